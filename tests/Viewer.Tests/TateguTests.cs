/*
 * Loads a house whose door mesh D1 has a quarter-turn action and whose window mesh G1 has none,
 * then taps parts and checks their mesh vertices and the sound manager's audio sources. The
 * constructor makes a SoundManager only when none exists, remembers it, and Dispose destroys only
 * that one. TapAt points the main camera at a point and raises the TapGesture on
 * UserInputController at the screen centre. Each test reads vertices, taps, runs viewer frames and
 * compares vertices again.
 */
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.SoundEffect;
using TouchScript.Gestures;
using TouchScript.Pointers;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    // Door/window actions: a tap on a part runs its tateguaction.json action.
    [Collection("Viewer")]
    public class TateguTests : System.IDisposable
    {
        /// <summary>
        /// Each mesh string is four x,y,z vertices: the door spans x 1 to 2 and y 0.5 to 2.5, the
        /// window x 4 to 5 and y 1 to 2, both at z 0. The four normals all point to -Z, towards the
        /// eyes at negative z.
        /// </summary>
        const string Door = "1,0.5,0,2,0.5,0,2,2.5,0,1,2.5,0", Window = "4,1,0,5,1,0,5,2,0,4,2,0", Normals = "0,0,-1,0,0,-1,0,0,-1,0,0,-1";
        // The door turns a quarter about the vertical hinge at x = 1 m.
        const string Actions = "{\"ActionData\":[{\"ActionUnit\":[{\"name\":\"open\",\"targets\":[\"D1\"],\"origin\":[1000,0,0],\"axis_rotate\":[0,0,0],\"key_frames\":["
            + "{\"elapsed_rate\":0,\"translate\":[0,0,0],\"rotate\":[0,0,0]},{\"elapsed_rate\":1,\"translate\":[0,0,0],\"rotate\":[0,1.5707964,0]}],\"type\":0}]}]}";
        // A ray that meets the door both shut (at x 1.56) and turned (at z 0.78).
        static readonly Vector3 Eye = new Vector3(3, 1.5f, -2), DoorPoint = new Vector3(1.2f, 1.5f, 0.5f);

        readonly ViewerWorld world;
        readonly AudioSource opening, closing;
        /// <summary>
        /// Set only when this instance created the SoundManager, so a manager that already existed
        /// is left alone.
        /// </summary>
        readonly GameObject madeSound;
        public TateguTests(ViewerWorld world)
        {
            this.world = world;
            var sound = SoundManager.Instance;
            if (sound == null)
            {
                sound = ViewerWorld.Make<SoundManager>("SoundManager", s =>
                {
                    // Clips go into private fields by name, so the manager has something to play
                    // for both directions.
                    ViewerWorld.Set(s, "openingTategu", new AudioClip());
                    ViewerWorld.Set(s, "closingTategu", new AudioClip());
                });
                madeSound = sound.gameObject;
            }
            // Opening is read from forwardAudio and closing from rewindAudio; the tests check
            // isPlaying on these to tell the direction of travel.
            opening = (AudioSource)ViewerWorld.Get(sound, "forwardAudio");
            closing = (AudioSource)ViewerWorld.Get(sound, "rewindAudio");
            // Errors are cleared first, so the load message and each later Assert.Empty cover only
            // this test's work.
            world.Errors.Clear();
            // Only D1 is named in the action targets, so G1 loads with no action. Load returns
            // false on failure, and the message then lists the collected errors.
            Assert.True(world.Load(new HouseData().With("tateguaction.json", Actions).With("components.json", HouseData.Component("3D立体(建具)",
                HouseData.Part("ドア", "", 10001, HouseData.MeshPart("ドア", "D1", HouseData.Wall, Door, Normals)),
                HouseData.Part("窓", "", 10001, HouseData.MeshPart("窓", "G1", HouseData.Wall, Window, Normals)))).Write()), string.Join("\n", world.Errors));
        }

        /// <summary>
        /// Parts are looked up by code in SceneData.codeGameObjectDic. The tests compare these mesh
        /// vertices, not transforms.
        /// </summary>
        Vector3[] Vertices(string code) => world.Main.SceneData.codeGameObjectDic[code].GetComponent<MeshFilter>().mesh.vertices;

        public void Dispose()
        {
            if (madeSound) Object.Destroy(madeSound);
            // Object.Destroy takes effect at the end of a frame, so one frame is run to finish it.
            ViewerWorld.Frames(1);
        }

        // A tap at the screen's centre with the camera at eye looking at the point (UserInputController's gesture, as TouchScript raises it).
        internal static void TapAt(Vector3 eye, Vector3 at)
        {
            var camera = ViewerWorld.EnsureMainCamera();
            camera.transform.position = eye;
            camera.transform.rotation = Quaternion.LookRotation(at - eye);
            // The camera looks straight at `at`, so a tap at the centre pixel casts a ray through
            // that point.
            UserInputController.Instance.GetComponent<TapGesture>().Tap(new Pointer { Position = new Vector2(camera.pixelWidth / 2f, camera.pixelHeight / 2f) });
        }

        [Fact]
        public void TapOpensQuarterTurnAndNextTapRestoresExactly()
        {
            var shut = Vertices("D1");
            TapAt(Eye, DoorPoint);
            ViewerWorld.Frames(10);
            Assert.True(opening.isPlaying);
            ViewerWorld.Frames(2 * 60);  // ActionFactory.AnimationLength 2 s
            // p' = O + AngleAxis(-90°, up)·(p - O), O = (1, 0, 0): the far edge x = 2 swings to z = 1.
            var open = Vertices("D1");
            // The action origin 1000,0,0 is expected to act as O = (1, 0, 0), and its y rotate of
            // 1.5707964 (π/2) as AngleAxis(-90°, up). Vertex 1 (2, 0.5, 0) gives p - O = (1, 0.5,
            // 0), which turns to (0, 0.5, 1); adding O gives (1, 0.5, 1).
            var expected = shut.Select(p => new Vector3(1, 0, 0) + Quaternion.AngleAxis(-90, Vector3.up) * (p - new Vector3(1, 0, 0))).ToArray();
            Assert.True((expected[1] - new Vector3(1, 0.5f, 1)).magnitude < 1e-5f);
            for (int i = 0; i < 4; i++) Assert.True((open[i] - expected[i]).magnitude < 1e-4f, $"{i}: {open[i]} vs {expected[i]}");
            Assert.False(opening.isPlaying);

            TapAt(Eye, DoorPoint);
            ViewerWorld.Frames(10);
            Assert.True(closing.isPlaying);
            ViewerWorld.Frames(2 * 60);
            // Exact equality: the second tap must return the very first vertices, not just close
            // ones.
            Assert.Equal(shut, Vertices("D1"));
            Assert.False(closing.isPlaying);
            Assert.Empty(world.Errors);
        }

        [Fact]
        public void TapWhileMovingPausesAndTapWhilePausedReverses()
        {
            var shut = Vertices("D1");
            TapAt(Eye, DoorPoint);
            // Forty frames is partway through the 2 s animation, so the door is caught moving.
            ViewerWorld.Frames(40);
            TapAt(Eye, DoorPoint);
            ViewerWorld.Frames(1);
            var paused = Vertices("D1");
            Assert.NotEqual(shut, paused);
            Assert.False(opening.isPlaying);
            ViewerWorld.Frames(60);
            // Sixty more frames with no change show a pause rather than a slowdown.
            Assert.Equal(paused, Vertices("D1"));

            TapAt(Eye, DoorPoint);
            ViewerWorld.Frames(10);
            Assert.True(closing.isPlaying);
            // Vertex 1 is the far edge, whose z grows while opening, so a smaller z means it is
            // moving back.
            Assert.True(Vertices("D1")[1].z < paused[1].z);  // swinging back
            ViewerWorld.Frames(60);
            Assert.Equal(shut, Vertices("D1"));
            Assert.False(closing.isPlaying);
        }

        [Fact]
        public void PartWithNoActionOnlyLogs()
        {
            var window = Vertices("G1");
            var door = Vertices("D1");
            var log = new System.Collections.Generic.List<string>();
            // Every Unity log line raised during the tap is collected.
            Application.LogCallback keep = (text, trace, type) => log.Add(text);
            Application.logMessageReceived += keep;
            // The eye looks straight along +Z at the window's centre, well away from the door at x
            // 1 to 2.
            TapAt(new Vector3(4.5f, 1.5f, -3), new Vector3(4.5f, 1.5f, 0));
            ViewerWorld.Frames(60);
            // The handler is removed before the asserts, so a failing assert cannot leave it
            // attached.
            Application.logMessageReceived -= keep;
            Assert.Contains(log, l => l.Contains("part : 窓"));  // the tap reached the window
            Assert.Contains("[DBG]Action List is null", log);
            Assert.Equal(window, Vertices("G1"));
            Assert.Equal(door, Vertices("D1"));
            Assert.False(opening.isPlaying);
            Assert.Empty(world.Errors);
        }
    }
}
