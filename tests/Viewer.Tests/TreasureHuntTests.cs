/*
 * Runs the treasure hunt on a loaded house. Build wires its UI tree, audio and chest template once
 * into static fields, and the constructor only ends a hunt that was left running. StartHunt loads
 * a house, runs the hunt to Config and presses start, returning the chests under the manager.
 * Tests then run frames through countdown, search, found-all or time-over and result, and Exit
 * checks the return to Stop. The last test calls TreasureHuntCommonData.RegisterData directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.TreasureHunt;
using TMPro;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    // The treasure hunt on a loaded house; its objects are made once per process, as its scene holds them.
    [Collection("Viewer")]
    public class TreasureHuntTests
    {
        // Floor 1 (base 0.5): one chest inside its outline, one outside (placed on the ground); floor 2 (base 3.3): one chest.
        const string Hunt = "{\"floors\":[{\"floor_id\":1,\"treasures\":[{\"pos\":[2,3],\"height\":0.3,\"message\":\"一つ目\"},{\"pos\":[10,10],\"height\":0.2,\"message\":\"庭\"}]},"
            + "{\"floor_id\":2,\"treasures\":[{\"pos\":[4,1],\"height\":0.5,\"message\":\"二階\\n見つけた\"}]}],\"limit_time_minutes\":2}";

        /// <summary>
        /// Static because xUnit makes a new class instance for each test, while the built objects
        /// must outlive it.
        /// </summary>
        static TreasureHunt hunt;
        static TreasureHuntConfig config;
        static TreasureHuntSearch search;
        static TreasureObjectManager manager;
        static TMP_Text countText, limitText, messageText, numText;
        static AudioSource bgm;
        static GameObject resultUI;
        static Image defence;
        /// <summary>
        /// Saved in StartHunt before Run switches the tool bar, so Exit can check it is restored.
        /// </summary>
        static ToolShowMode toolMode;

        readonly ViewerWorld world;
        public TreasureHuntTests(ViewerWorld world)
        {
            this.world = world;
            if (hunt == null) Build();
            // A hunt still running means an earlier test stopped midway; two frames let the exit
            // finish.
            if (hunt.IsRunning()) { hunt.Exit(); ViewerWorld.Frames(2); }  // after a failed test
            world.Errors.Clear();
        }

        /// <summary>
        /// The child is parented without keeping world position, then set active or inactive.
        /// Components added to an inactive child wait for activation before their Awake runs.
        /// </summary>
        static GameObject Child(string name, GameObject parent, bool active = true, params Type[] types)
        {
            var go = new GameObject(name, types);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(active);
            return go;
        }

        static void Build()
        {
            ViewerWorld.Make<TreasureHuntCommonData>("TreasureHuntCommonData");
            var audio = ViewerWorld.Make<TreasureHuntAudio>("TreasureHuntAudio", a =>
            {
                // Each clip is named after its field, so the tests can tell from bgm.clip.name
                // which one is playing.
                foreach (var f in new[] { "searching", "searchHurry", "timeout", "result", "tap", "foundTreasure" }) ViewerWorld.Set(a, f, new AudioClip { name = f });
            });
            bgm = (AudioSource)ViewerWorld.Get(audio, "bgmAudio");

            // The chest prefab: templates kept active under an inactive library root.
            var library = new GameObject("TreasureLibrary");
            // Instantiate copies activeSelf, so clones of the active templates come out active,
            // while the templates themselves sit out of the scene under the inactive root.
            library.SetActive(false);
            var chest = Child("TreasureObject", library, true, typeof(TapGesture));
            // The chest's TapGesture is wired in, so Tap on the gesture reaches the
            // TreasureObject.
            ViewerWorld.Set(chest.AddComponent<TreasureObject>(), "tapGesture", chest.GetComponent<TapGesture>());
            ViewerWorld.Set(chest.GetComponent<TreasureObject>(), "unfoundTreasure", Child("UnfoundTreasure", library));
            // On finding a chest, a clone of this template becomes the chest's first child, named
            // FoundTreasure(Clone).
            ViewerWorld.Set(chest.GetComponent<TreasureObject>(), "foundTreasure", Child("FoundTreasure", library));

            var root = new GameObject("TreasureHunt", typeof(RectTransform), typeof(Canvas));
            // The root stays inactive while it is wired, so no Awake runs until every field is set
            // at the end of Build.
            root.SetActive(false);
            Child("Stop", root).AddComponent<TreasureHuntStop>();
            // Config, Result and Search start hidden; Run shows Config, and the start button hides
            // it again.
            config = Child("Config", root, false).AddComponent<TreasureHuntConfig>();
            Child("Result", root, false).AddComponent<TreasureHuntResult>();
            var s = Child("Search", root, false);
            manager = Child("TreasureObjectManager", s).AddComponent<TreasureObjectManager>();
            ViewerWorld.Set(manager, "treasureObjectPrefab", chest);
            TMP_Text Text(string name, GameObject parent) => Child(name, parent, true, typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            limitText = Text("LimitTime", s);
            var limit = limitText.gameObject.AddComponent<TreasureHuntLimitTimeView>();
            ViewerWorld.Set(limit, "limitTimeText", limitText);
            var elapsed = Text("ElapsedTime", s);
            ViewerWorld.Set(elapsed.gameObject.AddComponent<TreasureHuntElapsedTimeView>(), "elapsedTimeText", elapsed);
            countText = Text("CountDown", s);
            var countDown = countText.gameObject.AddComponent<TreasureHuntCountDown>();
            ViewerWorld.Set(countDown, "countText", countText);
            ViewerWorld.Set(countDown, "treasureObjectManager", manager);
            messageText = Text("Message", s);
            var message = messageText.gameObject.AddComponent<TreasureHuntSearchMessage>();
            ViewerWorld.Set(message, "text", messageText);
            ViewerWorld.Set(message, "treasureObjectManager", manager);
            ViewerWorld.Set(message, "limitTimeView", limit);
            var padding = Child("TreasureNum", s, true, typeof(RectTransform));
            numText = Text("Num", padding);
            var num = padding.AddComponent<TreasureNumView>();
            ViewerWorld.Set(num, "treasureNumText", numText);
            ViewerWorld.Set(num, "paddingArea", padding.AddComponent<SizeFitterOnChildren>());
            ViewerWorld.Set(num, "treasureObjectManager", manager);
            // Its enabled state is asserted: on during the countdown and at time over, off during
            // the search.
            defence = Child("InputDefence", s, true, typeof(RectTransform)).AddComponent<Image>();
            ViewerWorld.Set(defence.gameObject.AddComponent<TreasureHuntInputDefence>(), "image", defence);
            Child("ScreenShot", s).AddComponent<TreasureHuntSearchScreenShot>();
            // Hidden until the Result sub-phase.
            resultUI = Child("ResultUI", s, false);
            search = s.AddComponent<TreasureHuntSearch>();
            ViewerWorld.Set(search, "treasureObjectManager", manager);
            ViewerWorld.Set(search, "limitTimeView", limit);
            ViewerWorld.Set(search, "resultUI", resultUI);
            hunt = root.AddComponent<TreasureHunt>();
            // Activation runs Awake across the whole tree at once, with every reference already
            // set.
            root.SetActive(true);
        }

        // Loads the house, runs the hunt (its title screen) and presses start.
        TreasureObject[] StartHunt(HouseData house)
        {
            ViewerWorld.EnsureMainCamera();
            Assert.True(world.Load(house.Write()), string.Join("\n", world.Errors));
            // Read before Run, which switches the tool bar to InvisibleThumbnailOnly.
            toolMode = ToolShowModeManager.Instance.Mode;
            hunt.Run();
            Assert.Equal(TreasureHuntPhase.Config, hunt.Phase);
            Assert.True(config.gameObject.activeSelf);
            Assert.Equal(ToolShowMode.InvisibleThumbnailOnly, ToolShowModeManager.Instance.Mode);
            config.OnStartButtonClick();
            Assert.Equal(TreasureHuntPhase.Search, hunt.Phase);
            Assert.False(config.gameObject.activeSelf);
            Assert.Equal(TreasureHuntSearchPhase.CountDown, search.SubPhase);
            // Chests are returned in the order they sit under the manager, which the tests expect
            // to match the JSON order.
            return manager.GetComponentsInChildren<TreasureObject>();
        }

        /// <summary>
        /// The countdown (3, 2, 1, GO) is given at most 400 frames.
        /// </summary>
        static void UntilSearch() => Assert.True(ViewerWorld.RunUntil(() => search.SubPhase == TreasureHuntSearchPhase.Search, 400));

        /// <summary>
        /// One frame after the tap lets the count and message views update.
        /// </summary>
        static void Tap(TreasureObject chest) { chest.GetComponent<TapGesture>().Tap(); ViewerWorld.Frames(1); }

        // Back to Stop: the chests are gone and the tool bar as it was before the hunt.
        static void Exit()
        {
            hunt.Exit();
            // Two frames let the destroyed chests disappear before the emptiness check.
            ViewerWorld.Frames(2);
            Assert.Equal(TreasureHuntPhase.Stop, hunt.Phase);
            Assert.Equal(toolMode, ToolShowModeManager.Instance.Mode);
            Assert.Empty(manager.GetComponentsInChildren<TreasureObject>());
            Assert.False(search.gameObject.activeSelf);
        }

        [Fact]
        public void RunToResultByTappingEveryChest()
        {
            // Cleared so the wait for a screenshot further on sees one taken by this run.
            TreasureHuntCommonData.Instance.ScreenShotImage = null;
            var chests = StartHunt(new HouseData().With("treasure_hunt.json", Hunt));
            // pos [x, z] plus the floor base and height give y. Floor 1: 0.5 + 0.3 = 0.8. The
            // chest outside the outline sits on the ground at its height alone, 0.2. Floor 2: 3.3
            // + 0.5 = 3.8.
            Assert.Equal(new[] { new Vector3(2, 0.8f, 3), new Vector3(10, 0.2f, 10), new Vector3(4, 3.8f, 1) }, chests.Select(c => c.transform.position));
            Assert.Equal("0/3", numText.text);
            // limit_time_minutes 2 shows as 02:00.
            Assert.Equal("02:00", limitText.text);
            Assert.StartsWith("建物内の宝箱を探してタッチしよう。", messageText.text);
            Assert.True(defence.enabled);

            Tap(chests[0]);  // not yet: the countdown runs
            Assert.False(chests[0].IsFound);
            Assert.Equal("0/3", numText.text);

            var shown = new List<string>();
            Assert.True(ViewerWorld.RunUntil(() =>
            {
                // Each new non-empty countdown text is recorded once, so the sequence can be
                // compared.
                if (countText.text != "" && shown.LastOrDefault() != countText.text) shown.Add(countText.text);
                return search.SubPhase == TreasureHuntSearchPhase.Search;
            }, 400));
            Assert.Equal(new[] { "3", "2", "1", "GO" }, shown);
            Assert.False(defence.enabled);
            Assert.True(bgm.isPlaying);
            Assert.Equal("searching", bgm.clip.name);
            // Seventy frames is just over one second, so 02:00 has dropped to 01:59.
            ViewerWorld.Frames(70);
            Assert.Equal("01:59", limitText.text);

            var messages = new[] { "一つ目", "庭", "二階\n見つけた" };
            for (int i = 0; i < 3; i++)
            {
                Tap(chests[i]);
                Assert.True(chests[i].IsFound);
                Assert.Equal("FoundTreasure(Clone)", chests[i].transform.GetChild(0).name);
                Assert.Equal($"{i + 1}/3", numText.text);
                Assert.Equal(messages[i], messageText.text);
            }
            Assert.Equal(TreasureHuntSearchPhase.FoundAll, search.SubPhase);
            Assert.False(bgm.isPlaying);
            // The found-all state takes a screenshot first, and the result UI stays hidden until
            // the Result sub-phase.
            Assert.True(ViewerWorld.RunUntil(() => TreasureHuntCommonData.Instance.ScreenShotImage != null, 90));
            Assert.False(resultUI.activeSelf);
            Assert.True(ViewerWorld.RunUntil(() => search.SubPhase == TreasureHuntSearchPhase.Result, 200));
            Assert.True(resultUI.activeSelf);
            Assert.Equal("result", bgm.clip.name);
            // The message stays on the last chest found.
            Assert.Equal(messages[2], messageText.text);
            Exit();
            Assert.Empty(world.Errors);
        }

        [Fact]
        public void TimeOverGoesBackToTheTitle()
        {
            StartHunt(new HouseData().With("treasure_hunt.json", Hunt));
            UntilSearch();
            // Ten frames a second from here.
            bool Run(Func<bool> done, int seconds) { for (int i = 0; i < seconds * 10; i++) { if (done()) return true; PlayerLoop.RunFrame(0.1f); } return done(); }
            Assert.True(Run(() => limitText.text == "01:00", 70));
            // One more step takes the time below one minute, which switches the music and message.
            PlayerLoop.RunFrame(0.1f);
            Assert.Equal("searchHurry", bgm.clip.name);
            Assert.Equal("のこり時間１分を切ったよ、急ごう！", messageText.text);
            Assert.True(Run(() => search.SubPhase == TreasureHuntSearchPhase.TimeOver, 70));
            Assert.Equal("00:00", limitText.text);
            Assert.Equal(Color.red, limitText.color);
            Assert.Equal("timeout", bgm.clip.name);
            Assert.Equal("残念、時間切れ。\nもう一度挑戦してみよう！", messageText.text);
            Assert.True(defence.enabled);
            // Time over returns to Config, the title, within 4 s.
            Assert.True(Run(() => hunt.Phase == TreasureHuntPhase.Config, 4));
            Assert.True(config.gameObject.activeSelf);
            // One frame for the chests' destruction to take effect.
            ViewerWorld.Frames(1);
            Assert.Empty(manager.GetComponentsInChildren<TreasureObject>());
            Exit();
            Assert.Empty(world.Errors);
        }

        [Fact]
        public void FoundChestTappedAgainDoesNotCount()
        {
            var chests = StartHunt(new HouseData().With("treasure_hunt.json", Hunt));
            UntilSearch();
            Tap(chests[0]);
            Assert.Equal("1/3", numText.text);
            // Six seconds is past the 5 s after which the found message gives way.
            ViewerWorld.Frames(6 * 60);  // the found message gives way to the guide after 5 s
            Assert.StartsWith("建物内の宝箱を探してタッチしよう。", messageText.text);
            Tap(chests[0]);
            Assert.Equal("1/3", numText.text);
            // Tapping a found chest again shows its message but leaves the count unchanged.
            Assert.Equal("一つ目", messageText.text);  // its message again
            Assert.Equal(TreasureHuntSearchPhase.Search, search.SubPhase);
            Exit();
        }

        [Fact]
        public void RandomChestsAroundTheStartWhenTheDataGivesNone()
        {
            var camera = ViewerWorld.EnsureMainCamera();
            // With identity rotation the camera looks along +Z, so the point 2 ahead is (3, 1.5,
            // 3), and ±1.5 gives x and z from 1.5 to 4.5.
            camera.transform.position = new Vector3(3, 1.5f, 1);
            camera.transform.rotation = Quaternion.identity;
            // No treasure_hunt.json, so there are no chests in the data.
            var chests = StartHunt(new HouseData());
            // 5 chests (TreasureHuntCommonData's default) on floor 1, within ±1.5 of the point 2 ahead of the start view, 3 minutes.
            Assert.Equal(5, chests.Length);
            Assert.Equal("0/5", numText.text);
            Assert.Equal("03:00", limitText.text);
            foreach (var p in chests.Select(c => c.transform.position))
                Assert.True(p.x >= 1.5f && p.x <= 4.5f && p.z >= 1.5f && p.z <= 4.5f && p.y >= 1.5f && p.y <= 3f, p.ToString());
            Exit();
        }

        [Fact]
        public void RegisterDataKeepsOnlyReadyData()
        {
            var common = TreasureHuntCommonData.Instance;
            var plan = JsonUtility.FromJson<JsonPlanData>("{\"plan\":{\"floors\":[" + HouseData.PlanFloor(1, 0.5) + "," + HouseData.PlanFloor(2, 3.3) + "]}}");
            // Valid data keeps a limit of 0 rather than the default 3 minutes, and its two
            // treasures give TreasureNum 2.
            var untimed = JsonUtility.FromJson<JsonTreasureHuntData>("{\"floors\":[{\"floor_id\":2,\"treasures\":[{\"pos\":[1,2]},{\"pos\":[3,4]}]}],\"limit_time_minutes\":0}");
            common.RegisterData(untimed, plan);
            Assert.Same(untimed, common.TreasureHuntData);
            Assert.Equal(0, common.LimitTimeMinutes);
            Assert.Equal(2, common.TreasureNum);
            Assert.Equal(new Dictionary<int, float> { { 1, 0.5f }, { 2, 3.3f } }, common.FloorBaseDic);
            // A treasure with a 3-value pos makes the whole data invalid, and no treasure is nothing to find: both fall back to random chests.
            foreach (var json in new[] { "{\"floors\":[{\"floor_id\":1,\"treasures\":[{\"pos\":[1,2]},{\"pos\":[1,2,3]}]}],\"limit_time_minutes\":4}", "{\"floors\":[],\"limit_time_minutes\":4}" })
            {
                // Without a plan and with data thrown out, the defaults hold: 3 minutes, 5 chests
                // and no floor bases.
                common.RegisterData(JsonUtility.FromJson<JsonTreasureHuntData>(json), null);
                Assert.Null(common.TreasureHuntData);
                Assert.Equal(3, common.LimitTimeMinutes);
                Assert.Equal(5, common.TreasureNum);
                Assert.Empty(common.FloorBaseDic);
            }
        }
    }
}
