/*
 * Loads a house through ViewerWorld, presses the feature buttons or calls the camera input
 * handler, and checks the resulting materials, UVs, popup text and button colours. Colour, Pattern
 * and Scheme build the JSON for colorchange.json and coordinate.json, and House adds lights, a
 * glass part G1 and a billboard to the kit's house. The buttons are built once per process through
 * On, Tool and Make and reused by every test. Load clears the world's errors before each load, so
 * the check in Dispose covers only the current test.
 */
using System;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.PhotoWall;
using Assets.Scripts.SceneLight;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // Colour change, colour coordinate, material mode, room lights, translucent house, each from its button or input handler.
    [Collection("Viewer")]
    public class ColourAndMaterialTests : IDisposable
    {
        /// <summary>
        /// Every pattern carries this same view point, and Pattern sets keep_view_point to false.
        /// </summary>
        const string VP = "\"view_point\":{\"position\":[3,1.5,14],\"to\":[3,1.5,2.5],\"up\":[0,1,0],\"aori\":false,\"viewing_angle\":60}";
        /// <summary>
        /// One colour entry; uvs, when given, holds target_codes entries, each with a code and four
        /// UV corners. By the assertions, base material 10001 shows as "Siding(Clone)", 10002 as
        /// "Wood(Clone)" and 10003 as "Beige(Clone)".
        /// </summary>
        static string Colour(string maker, string name, string tex, int mat, string uvs = "") =>
            $"{{\"maker\":\"{maker}\",\"name\":\"{name}\",\"texture_url\":\"{tex}\",\"base_material\":{mat},\"target_codes\":[{uvs}]}}";
        /// <summary>
        /// One pattern with a single target code and its colours in the order they are stepped
        /// through.
        /// </summary>
        static string Pattern(string name, string target, params string[] colours) =>
            $"{{\"name\":\"{name}\",\"keep_view_point\":false,{VP},\"targets\":[\"{target}\"],\"colors\":[{string.Join(",", colours)}]}}";
        /// <summary>
        /// Two colours for W1: plain 10001, then the wood texture with UVs on a square of side 2,
        /// which the colour-change test checks as Square(2).
        /// </summary>
        static readonly string WallPattern = Pattern("外壁色", "W1", Colour("A社", "白", "", 10001), Colour("A社", "木目", "wood.png", 10002, "{\"code\":\"W1\",\"uvs\":[0,0,2,0,2,2,0,2]}"));
        /// <summary>
        /// The wall pattern first and a floor pattern for F1 with three colours second; this order
        /// gives the list items and the "(n/3)" counts in the popups.
        /// </summary>
        static readonly string TwoPatterns = "{\"colorchanges\":[" + WallPattern + "," +
            Pattern("床色", "F1", Colour("B社", "ベージュ", "", 10003), Colour("B社", "外壁", "", 10001), Colour("B社", "木", "wood.png", 10002)) + "]}";
        /// <summary>
        /// One coordinate scheme with one part whose single target code gets UVs on a square of
        /// side uv.
        /// </summary>
        static string Scheme(string name, string side, string part, int mat, string code, int uv) =>
            $"{{\"name\":\"{name}\",\"side\":\"{side}\",\"buzai_color_table\":[{{\"base_material\":{mat},\"name\":\"{part}\",\"texture_url\":\"\",\"target_codes\":[" +
            $"{{\"code\":\"{code}\",\"uvs\":[0,0,{uv},0,{uv},{uv},0,{uv}]}}]}}]}}";
        /// <summary>
        /// Version 1 with a single outside scheme: W1 becomes 10003 with UVs on a square of side 3,
        /// plus a textured floor part that lists no target codes.
        /// </summary>
        static readonly string Natural = "{\"version\":1,\"coordinates\":[{\"name\":\"ナチュラル\",\"side\":\"outside\",\"buzai_color_table\":[" +
            "{\"base_material\":10003,\"name\":\"外壁\",\"texture_url\":\"\",\"target_codes\":[{\"code\":\"W1\",\"uvs\":[0,0,3,0,3,3,0,3]}]}," +
            "{\"base_material\":10002,\"name\":\"1F床\",\"texture_url\":\"wood.png\",\"target_codes\":[]}]}]}";

        readonly ViewerWorld world;
        public ColourAndMaterialTests(ViewerWorld world) { this.world = world; }
        /// <summary>
        /// xUnit calls this after every test, so an error logged by any step fails that test.
        /// </summary>
        public void Dispose() => Assert.Empty(world.Errors);  // nothing the viewer logged as an error while the job ran

        // The kit's house plus a spot light, a glass pane (G1) and a billboard.
        static HouseData House() => new HouseData()
            .With("model.json", "{\"name\":\"House\",\"component\":[],\"light\":{\"point_light\":[" + HouseData.PointLight("PL1", 2.3) + "," + HouseData.PointLight("PL2", 5.2) +
                "],\"spot_light\":[{\"name\":\"SL1\",\"article_name\":\"SP\",\"intensity\":3,\"color\":\"#FFFFFF\",\"shadow_mode\":true,\"spot_angle\":40,\"position\":[3,2.5,2],\"to\":[3,0.5,2]}]},\"billboard\":[{\"name\":\"木\",\"width\":2,\"height\":3,\"position\":[8,0,2],\"texture_url\":\"\",\"white_mask_url\":\"\"}]}")
            .With("components.json", System.Text.Encoding.UTF8.GetString(new HouseData().Entries["components.json"]) + "\n" + HouseData.Component("3D立体(窓)",
                HouseData.Part("窓", "", 10001, HouseData.MeshPart("窓", "G1", (int)BuzaiType.ガラス, "1,1,-0.1,2,1,-0.1,2,2,-0.1,1,2,-0.1", "0,0,-1,0,0,-1,0,0,-1,0,0,-1"))));

        /// <summary>
        /// The errors are cleared first, so a failed load reports only its own errors; the ten
        /// frames then let the loaded scene settle before the checks.
        /// </summary>
        void Load(HouseData house) { world.Errors.Clear(); Assert.True(world.Load(house.Write()), string.Join("\n", world.Errors)); Frames(10); }
        SceneData Data => world.Main.SceneData;
        /// <summary>
        /// The dictionary lookup throws when the house has no part with that code.
        /// </summary>
        GameObject Code(string code) => Data.codeGameObjectDic[code];
        static Material Mat(GameObject go) => go.GetComponent<MeshRenderer>().sharedMaterial;
        static Vector2[] Uv(GameObject go) => go.GetComponent<MeshFilter>().mesh.uv;
        static Vector2[] Square(float s) => new[] { new Vector2(0, 0), new Vector2(s, 0), new Vector2(s, s), new Vector2(0, s) };
        /// <summary>
        /// Finds the part carrying the code and returns its material from partMaterialDic by base
        /// material, texture and BuzaiType, which is the material the renderer should show in
        /// standard mode.
        /// </summary>
        Material Own(string code) { var p = Data.parts.items.First(i => i.mesh_part.Any(m => m.code == code)); return Data.partMaterialDic[new SceneData.PartMaterialDicKey(p.base_material, p.texture_url, p.BuzaiType)]; }
        static GameObject Field(object o, string f) => (GameObject)Get(o, f);

        // The scene's buttons, made once for the process (their handlers stay on static events).
        static readonly Color Selected = Color.yellow;
        /// <summary>
        /// Returns the component already on the object, so repeated reads of ColourButton or
        /// CoordinateButton reuse one button.
        /// </summary>
        static T On<T>(GameObject go, params Type[] beside) where T : MonoBehaviour
        {
            if (go.GetComponent<T>() is T have) return have;
            var was = go.activeSelf;
            // Unity runs Awake for an added component only once its object is active.
            go.SetActive(true);  // as in the scene: the button has woken before the feature hides it
            foreach (var t in beside) go.AddComponent(t);
            var b = go.AddComponent<T>();
            Set(b, "selectedColor", Selected);
            // Restores the object's earlier active state so the feature still decides whether the
            // button shows.
            go.SetActive(was);
            return b;
        }
        /// <summary>
        /// The button object comes from the feature's private field; Button and Image go on beside
        /// it because the click handler colours the Image.
        /// </summary>
        static ColorChangeButton ColourButton => On<ColorChangeButton>(Field(ColorChange.Instance, "colorChangeButton"), typeof(Button), typeof(Image));
        static ColorCoordinateButton CoordinateButton => On<ColorCoordinateButton>(Field(ColorCoordinate.Instance, "colorCoordinateButton"), typeof(Button), typeof(Image));
        /// <summary>
        /// Builds a tool button and writes its private enum fields via reflection, converting the
        /// int to whatever enum type the field already holds; a side below 0 keeps the default.
        /// </summary>
        static T Tool<T>(int operation, int side = -1) where T : MonoBehaviour
        {
            var b = new GameObject(typeof(T).Name).AddComponent<T>();
            Set(b, "operation", Enum.ToObject(Get(b, "operation").GetType(), operation));
            if (side >= 0) Set(b, "side", Enum.ToObject(Get(b, "side").GetType(), side));
            return b;
        }
        /// <summary>
        /// Operation 0 steps forward and 1 steps back, as the tests use them.
        /// </summary>
        static readonly ColorChangeToolButton ColourForward = Tool<ColorChangeToolButton>(0), ColourBack = Tool<ColorChangeToolButton>(1);
        /// <summary>
        /// Side 0 drives the single coordinate tool, 1 the outside schemes and 2 the inside
        /// schemes.
        /// </summary>
        static readonly ColorCoordinateToolButton CoordForward = Tool<ColorCoordinateToolButton>(0, 0), CoordBack = Tool<ColorCoordinateToolButton>(1, 0),
            OutsideForward = Tool<ColorCoordinateToolButton>(0, 1), InsideForward = Tool<ColorCoordinateToolButton>(0, 2);
        /// <summary>
        /// The child "Arrow" holds the Text that Arrow reads, "▲" while the list is open and "▼"
        /// while it is shut.
        /// </summary>
        static readonly ColorChangeListButton ListButton = Make<ColorChangeListButton>("ListButton", l => new GameObject("Arrow", typeof(Text)).transform.SetParent(l.transform, false));
        /// <summary>
        /// Each call makes a new object, so the two modes are kept in static fields below.
        /// </summary>
        static MaterialModeButton ModeButton(MaterialMode mode) => Make<MaterialModeButton>(mode.ToString(), b => { Set(b, "mode", mode); Set(b, "selectedColor", Selected); }, typeof(Button), typeof(Image));
        static readonly MaterialModeButton Skeleton = ModeButton(MaterialMode.スケルトン), White = ModeButton(MaterialMode.白模型);
        static readonly SceneLightModeButton LightButton = Make<SceneLightModeButton>("LightButton", b => Set(b, "selectedColor", Selected), typeof(Button), typeof(Image));
        /// <summary>
        /// The main camera's input handler, read by reflection; tests call its tap and drag methods
        /// as a user's input would.
        /// </summary>
        static IUserInputTarget Input(ViewerWorld w) => (IUserInputTarget)Get(w.Main, "mainCameraUserInput");
        static string Arrow => ListButton.GetComponentInChildren<Text>().text;

        [Fact]
        public void ColourChangeStepsThePatternsColours()
        {
            // Before the feature is switched on, the first pattern is already named as current.
            Load(House().With("colorchange.json", TwoPatterns));
            Assert.Equal("外壁色", ColorChange.Instance.currentPatternNameText.text);
            ColourButton.OnClick();
            Assert.True(ColorChange.Instance.IsOn);
            Assert.Equal("カラーチェンジ", Popup);
            Assert.Equal(Selected, ColourButton.GetComponent<Image>().color);
            Assert.True(Field(ColorChange.Instance, "colorChangeToolButton").activeSelf);

            ColourForward.OnClick();  // the index starts at 0 and is stepped first: the second colour
            Assert.Equal("Wood(Clone)", Mat(Code("W1")).name);
            Assert.Same(TextureDB.GetTexture("wood.png"), Mat(Code("W1")).mainTexture);
            // The UVs come from the colour's own target code, a square of side 2.
            Assert.Equal(Square(2), Uv(Code("W1")));
            Assert.Equal("A社 木目\n(2/2)", Popup);
            Assert.Equal(30, PopupLabel().fontSize);

            // With two patterns the list opens, and the arrow flips.
            ListButton.OnClick();
            Assert.Equal("▲", Arrow);
            var items = Field(ColorChange.Instance, "scrollViewContents").GetComponentsInChildren<ColorChangeItem>(true);
            Assert.Equal(new[] { "外壁色", "床色" }, items.Select(i => i.colorName));
            // Picking the second pattern selects it and steps it once, from index 0 to the second
            // colour, 2/3; the list closes.
            items[1].OnClick();
            Assert.Equal("床色", ColorChange.Instance.currentPatternNameText.text);
            Assert.Equal("Siding(Clone)", Mat(Code("F1")).name);
            Assert.Equal("B社 外壁\n(2/3)", Popup);
            Assert.False(ColorChange.Instance.IsColorPatternListShown());

            Input(world).OnTapped(Code("W1"), null);  // a tap on a part of the other pattern selects it and steps it
            Assert.Equal("外壁色", ColorChange.Instance.currentPatternName);
            // W1 was on its second colour, so one more step wraps it to the first, 1/2.
            Assert.Equal("Siding(Clone)", Mat(Code("W1")).name);
            Assert.Equal("A社 白\n(1/2)", Popup);
            ColourButton.OnClick();
            Assert.False(ColorChange.Instance.IsOn);
            // Switching off returns the button to white.
            Assert.Equal(Color.white, ColourButton.GetComponent<Image>().color);
        }

        // A target code that no part of the house carries is passed over; the parts that are there still change.
        [Fact]
        public void ColourChangeSkipsACodeTheHouseLacks()
        {
            // X9 is put before W1 in the targets, so the missing code comes first.
            Load(House().With("colorchange.json", "{\"colorchanges\":[" + WallPattern.Replace("[\"W1\"]", "[\"X9\",\"W1\"]") + "]}"));
            ColourButton.OnClick();
            ColourForward.OnClick();
            Assert.Equal("Wood(Clone)", Mat(Code("W1")).name);
            ColourButton.OnClick();
        }

        [Fact]
        public void ColourCoordinateAppliesTheScheme()
        {
            Load(House().With("coordinate.json", Natural));
            CoordinateButton.OnClick();
            Assert.True(ColorCoordinate.Instance.IsOn);
            Assert.Equal("カラーコーディネート", Popup);
            Assert.True(Field(ColorCoordinate.Instance, "colorCoordinateToolButton").activeSelf);
            CoordForward.OnClick();
            Assert.Equal("ナチュラル", Popup);
            Assert.Equal("Beige(Clone)", Mat(Code("W1")).name);
            Assert.Equal("Wood(Clone)", Mat(Code("F1")).name);
            // F1 gets a new wood material carrying the texture, not its own; F2 and G1, which the
            // scheme does not name, keep their own.
            Assert.NotSame(Own("F1"), Mat(Code("F1")));
            Assert.Same(TextureDB.GetTexture("wood.png"), Mat(Code("F1")).mainTexture);
            Assert.Same(Own("F2"), Mat(Code("F2")));
            Assert.Same(Own("G1"), Mat(Code("G1")));
            // The scheme's UVs for W1, a square of side 3.
            Assert.Equal(Square(3), Uv(Code("W1")));
            CoordinateButton.OnClick();
        }

        [Fact]
        public void ColourCoordinateInsideAndOutside()
        {
            // Version 2 with one outside and one inside scheme; this switches on the
            // inside/outside tool instead of the single one.
            Load(House().With("coordinate.json", "{\"version\":2,\"coordinates\":[" + Scheme("外観A", "outside", "外壁", 10003, "W1", 3) + "," +
                Scheme("内装A", "inside", "1F床", 10001, "F1", 2) + "]}"));
            CoordinateButton.OnClick();
            Assert.True(Field(ColorCoordinate.Instance, "colorCoordinateToolNaigaiButton").activeSelf);
            Assert.False(Field(ColorCoordinate.Instance, "colorCoordinateToolButton").activeSelf);
            // The outside step changes only W1; F1 keeps its own material.
            OutsideForward.OnClick();
            Assert.Equal("外観A", Popup);
            Assert.Equal("Beige(Clone)", Mat(Code("W1")).name);
            Assert.Same(Own("F1"), Mat(Code("F1")));
            // The inside step changes F1 and leaves the outside colour on W1.
            InsideForward.OnClick();
            Assert.Equal("内装A", Popup);
            Assert.Equal("Siding(Clone)", Mat(Code("F1")).name);
            Assert.Equal(Square(2), Uv(Code("F1")));
            Assert.Equal("Beige(Clone)", Mat(Code("W1")).name);
            OutsideForward.OnClick();  // past the last outside scheme: standard, outside only
            Assert.Equal("標準", Popup);
            Assert.Same(Own("W1"), Mat(Code("W1")));
            // The own UVs of W1 are the unit square.
            Assert.Equal(Square(1), Uv(Code("W1")));
            Assert.Equal("Siding(Clone)", Mat(Code("F1")).name);
            CoordinateButton.OnClick();
        }

        [Fact]
        public void MaterialModeSkeletonWhiteAndBack()
        {
            Load(House());
            // The own material names are taken before any mode change so standard mode can be
            // compared with them.
            var own = new[] { "W1", "F1", "F2", "G1" }.Select(c => Mat(Code(c)).name).ToArray();
            Skeleton.OnClick();
            Assert.Equal(MaterialMode.スケルトン, MaterialModeManager.Instance.Mode);
            Assert.Equal("スケルトン", Popup);
            Assert.Equal(Selected, Skeleton.GetComponent<Image>().color);
            Assert.Equal("Skeleton(Clone)", Mat(Code("W1")).name);
            // The glass part G1 gets NoDraw, and F1 keeps its own material in skeleton mode.
            Assert.Equal("NoDraw(Clone)", Mat(Code("G1")).name);
            Assert.Same(Own("F1"), Mat(Code("F1")));
            White.OnClick();
            Assert.Equal("白模型", Popup);
            // Choosing another mode clears the colour on the previous mode button.
            Assert.Equal(Color.white, Skeleton.GetComponent<Image>().color);
            Assert.Equal(Selected, White.GetComponent<Image>().color);
            foreach (var c in new[] { "W1", "F1", "F2" }) Assert.Equal("White(Clone)", Mat(Code(c)).name);
            // White mode gives the parts one shared material object.
            Assert.Same(Mat(Code("W1")), Mat(Code("F2")));
            Assert.Equal("NoDraw(Clone)", Mat(Code("G1")).name);
            White.OnClick();  // the active button again: standard, each renderer gets back its own material
            Assert.Equal(MaterialMode.標準, MaterialModeManager.Instance.Mode);
            Assert.Equal("標準", Popup);
            // Unity adds " (Instance)" to a material it instanced for a renderer, so that suffix
            // is removed before comparing.
            Assert.Equal(own, new[] { "W1", "F1", "F2", "G1" }.Select(c => Mat(Code(c)).name.Replace(" (Instance)", "")));
        }

        [Fact]
        public void RoomLightsOneAFrameAndOffAtOnce()
        {
            Load(House());
            // Point lights PL1 and PL2 first, then spot light SL1, which is the order they switch
            // on.
            var lights = Data.scene.light.point_light.Select(p => p.gameObject).Concat(Data.scene.light.spot_light.Select(p => p.gameObject)).ToArray();
            // The config window's light slider follows the feature: 1 when on, 0 when off.
            var slider = (Slider)Get(Assets.Scripts.Config.ConfigWindow.Instance, "lightSlider");
            Assert.All(lights, l => Assert.False(l.activeSelf));
            LightButton.OnClick();
            Assert.True(SceneLightManager.Instance.IsOn);
            Assert.True(Data.IsLightOn);
            Assert.Equal(Selected, LightButton.GetComponent<Image>().color);
            Assert.Equal(1, slider.value);
            // The lights go on one a frame: only the first right after the click, all three two
            // frames later.
            Assert.Equal(new[] { true, false, false }, lights.Select(l => l.activeSelf));
            Frames(1);
            Assert.Equal(new[] { true, true, false }, lights.Select(l => l.activeSelf));
            Frames(1);
            Assert.Equal(new[] { true, true, true }, lights.Select(l => l.activeSelf));
            Assert.Equal(1.5f, lights[2].GetComponent<UnityEngine.Light>().intensity);
            LightButton.OnClick();
            // Switching off turns every light off at once, with no frames in between.
            Assert.False(Data.IsLightOn);
            Assert.Equal(0, slider.value);
            Assert.All(lights, l => Assert.False(l.activeSelf));
        }

        [Fact]
        public void TranslucentHouseWhileTheCameraIsDragged()
        {
            Load(House());
            var camera = EnsureMainCamera().gameObject;  // the drag asks whether the camera is inside
            camera.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            var photo = new GameObject("photo").AddComponent<Image>();
            photo.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            // The photo wall needs a photo image and a background camera under the main camera;
            // Make sets them through reflection.
            var background = new GameObject("Background Camera", typeof(Camera)).GetComponent<Camera>();
            photo.transform.SetParent(camera.transform);
            background.transform.SetParent(camera.transform);
            var wall = Make<PhotoWallOperation>("PhotoWall", p => { Set(p, "photo", photo); Set(p, "BackgroundCamera", background); });
            try
            {
                var board = Data.billboards.items[0].gameObject.GetComponentInChildren<MeshRenderer>();
                var boardOwn = board.sharedMaterial;
                var wallOwn = Mat(Code("W1")).name;
                Input(world).OnTransformStarted(null, null);  // the photo wall is off: nothing
                Assert.Equal(wallOwn, Mat(Code("W1")).name);
                // Writing the auto-property's backing field switches the photo wall on without its
                // button.
                Set(wall, "<isOn>k__BackingField", true);
                Input(world).OnTransformStarted(null, null);
                // During the drag, every house part shares one semi-transparent material, and the
                // billboard gets a semi-transparent one of its own.
                var semi = Mat(Code("W1"));
                Assert.Equal("Custom_SemiTransparent(Clone)", semi.name);
                Assert.All(new[] { "F1", "F2", "G1" }, c => Assert.Same(semi, Mat(Code(c))));
                Assert.Equal("Billboard_SemiTransparent(Clone)", board.sharedMaterial.name);
                // When the drag ends, each part gets back its own material, and the billboard gets
                // back the same material object at full alpha.
                Input(world).OnTransformCompleted(null, null);
                Assert.Equal(wallOwn, Mat(Code("W1")).name.Replace(" (Instance)", ""));
                Assert.Same(boardOwn, board.sharedMaterial);
                Assert.Equal(1f, boardOwn.color.a);
            }
            finally
            {
                // DestroyImmediate removes the objects now rather than at the frame's end, so the
                // next test never finds them.
                UnityEngine.Object.DestroyImmediate(wall.gameObject);
                UnityEngine.Object.DestroyImmediate(photo.gameObject);
                UnityEngine.Object.DestroyImmediate(background.gameObject);
                typeof(SingletonMonoBehaviour<PhotoWallOperation>).GetProperty("Instance").SetValue(null, null);  // later loads must not reach it
            }
        }

        [Fact]
        public void ColoursAndSchemesWrapAround()
        {
            Load(House().With("colorchange.json", TwoPatterns).With("coordinate.json", Natural));
            ColourButton.OnClick();
            ColorChange.Instance.currentPatternNameText.text = "床色";  // the name shown differs: the first press selects it and steps forward
            // From index 0 this gives the second colour, 2/3.
            ColourBack.OnClick();
            Assert.Equal("B社 外壁\n(2/3)", Popup);
            ColourForward.OnClick();
            // Two steps forward from 2/3 pass 3/3 and wrap to 1/3.
            ColourForward.OnClick();
            Assert.Equal("B社 ベージュ\n(1/3)", Popup);
            // One step back from 1/3 wraps to the last colour, 3/3.
            ColourBack.OnClick();
            Assert.Equal("B社 木\n(3/3)", Popup);
            Assert.Equal("Wood(Clone)", Mat(Code("F1")).name);

            CoordinateButton.OnClick();
            CoordBack.OnClick();  // back from standard: the last scheme
            Assert.Equal("ナチュラル", Popup);
            CoordForward.OnClick();  // past the last scheme: standard
            Assert.Equal("標準", Popup);
            // Standard puts the own material back on every part the scheme had changed.
            foreach (var c in new[] { "W1", "F1", "F2" }) Assert.Same(Own(c), Mat(Code(c)));
            Assert.Equal(Square(1), Uv(Code("W1")));
            CoordinateButton.OnClick();
        }

        [Fact]
        public void FeaturesSwitchEachOtherOff()
        {
            // Turning one feature on turns the others off: skeleton mode ends colour change and
            // hides its tool, coordinate sets the mode back to standard, and colour change ends
            // coordinate.
            Load(House().With("colorchange.json", TwoPatterns).With("coordinate.json", Natural));
            ColourButton.OnClick();
            Skeleton.OnClick();
            Assert.False(ColorChange.Instance.IsOn);
            Assert.False(Field(ColorChange.Instance, "colorChangeToolButton").activeSelf);
            Assert.Equal(Color.white, ColourButton.GetComponent<Image>().color);
            CoordinateButton.OnClick();
            Assert.True(ColorCoordinate.Instance.IsOn);
            Assert.Equal(MaterialMode.標準, MaterialModeManager.Instance.Mode);
            Assert.Same(Own("W1"), Mat(Code("W1")));
            ColourButton.OnClick();
            Assert.True(ColorChange.Instance.IsOn);
            Assert.False(ColorCoordinate.Instance.IsOn);
            Assert.False(Field(ColorCoordinate.Instance, "colorCoordinateToolButton").activeSelf);
            Assert.Equal(Color.white, CoordinateButton.GetComponent<Image>().color);
            ColourButton.OnClick();
        }

        [Fact]
        public void HarmlessMistakesAreIgnored()
        {
            Load(House());  // no colour data: the buttons do nothing
            ColourButton.OnClick();
            CoordinateButton.OnClick();
            Assert.False(ColorChange.Instance.IsOn);
            Assert.False(ColorCoordinate.Instance.IsOn);
            // With no colour data the feature buttons themselves stay hidden.
            Assert.False(Field(ColorChange.Instance, "colorChangeButton").activeSelf);
            Assert.False(Field(ColorCoordinate.Instance, "colorCoordinateButton").activeSelf);

            Load(House().With("colorchange.json", "{\"colorchanges\":[" + WallPattern + "]}"));
            ColourButton.OnClick();
            ListButton.OnClick();  // one pattern: the list does not open
            Assert.Equal("▼", Arrow);
            Assert.False(ColorChange.Instance.IsColorPatternListShown());
            var popup = Popup;
            Input(world).OnTapped(Code("F1"), null);  // a part in no pattern
            Assert.Same(Own("F1"), Mat(Code("F1")));
            // The popup keeps the text it had before the tap.
            Assert.Equal(popup, Popup);
            ColourButton.OnClick();
        }
    }
}
