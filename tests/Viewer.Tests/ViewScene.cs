using System.Linq;
using Assets.Scripts;
using Assets.Scripts.CircleMove;
using Assets.Scripts.Core;
using Assets.Scripts.Danmen;
using Assets.Scripts.Lib;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.Thumbnail;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;
using VT = Assets.Scripts.Core.JsonData.JsonCamera.ViewType;

namespace Viewer.Tests
{
    // What the view jobs (cross-section, solar, perspective correction, circle move, thumbnails) read in the scene, added to
    // the kit's world once: the main camera (MainCamera + SmoothMove), the suns, the thumbnail strip, and the jobs' buttons.
    public static class ViewScene
    {
        public static DanmenModeButton Danmen;
        public static DanmenModeOperation DanmenModes;
        public static SliderEx DanmenSlider;
        public static SolarSimulationModeButton Solar;
        public static Slider SolarTime;
        public static AoriHoseiButton Aori;
        public static CircleMoveButton Circle;
        public static ThumbnailGroupButton InsideGroup;
        public static TextMeshProUGUI Indicator;
        public static Transform Strip;
        public static readonly Color Selected = Color.red;

        public static void Ensure()
        {
            if (Danmen) return;
            EnsureMainCamera();
            if (!SunLight.Instance) RenderSettings.sun = Make<SunLight>("Sun", null, typeof(Light)).Light;
            if (!ThumbnailSunLight.Instance) Make<ThumbnailSunLight>("Thumbnail Sun", null, typeof(Light)).Light.enabled = false;
            if (!ThumbnailCamera.Instance) Make<ThumbnailCamera>("Thumbnail Camera", null, typeof(Camera));
            // Two thumbnail slots placed in the strip (SharedThumbnail reuses them); its Start runs before any load.
            Strip = SharedThumbnail.Instance ? SharedThumbnail.Instance.transform : Make<SharedThumbnail>("SharedThumbnail", s =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var slot = new GameObject("Slot" + i, typeof(RectTransform), typeof(RawImage), typeof(Button));
                    slot.transform.SetParent(s.transform, false);
                    var image = slot.AddComponent<ThumbnailImage>();
                    Set(image, "_Text", Child<TextMeshProUGUI>(image));
                    slot.GetComponent<Button>().onClick.AddListener(image.MoveMainCameraToThumbnailView);
                }
            }, typeof(RectTransform)).transform;
            Indicator = Make<ThumbnailListIndicator>("Indicator", null, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            InsideGroup = Button<ThumbnailGroupButton>("Inside", b => { Set(b, "_GroupType", VT.Inside); Child<TextMeshProUGUI>(b); }, b => b.Activate);

            Danmen = Button<DanmenModeButton>("DanmenModeButton", b => Set(b, "selectedColor", Selected), b => b.OnClick);
            DanmenModes = Make<DanmenModeOperation>("DanmenModeOperation", op =>
            {
                foreach (var mode in new[] { DanmenMode.F1, DanmenMode.F2, DanmenMode.F3, DanmenMode.F4, DanmenMode.Forward, DanmenMode.Back, DanmenMode.Left, DanmenMode.Right })
                {
                    var b = Button<DanmenToolButton>(mode.ToString(), t => { Set(t, "mode", mode); Set(t, "buttonName", mode.ToString()); Child<Text>(t).text = mode.ToString(); }, t => t.OnClick);
                    b.transform.SetParent(op.transform, false);
                }
            });
            DanmenSlider = Slider("DanmenPosSlider");
            DanmenSlider.onValueChanged.AddListener(DanmenSlider.gameObject.AddComponent<DanmenPosSlider>().OnValueChanged);

            // The solar panel: the kit's SolarOperation gets its sun, slider (seconds of the day), text and two season buttons.
            var solar = SolarOperation.Instance;
            solar.directional_light = new GameObject("Directional Light").AddComponent<Light>();
            solar.informationArea = new GameObject("Information").AddComponent<Text>();
            solar.option.AddComponent<SolarOptions>();
            foreach (var mode in new[] { SolarSimulator.MODE.現在, SolarSimulator.MODE.夏至 })
                Button<SolarOptionButton>(mode.ToString(), b => Set(b, "mode", mode), b => b.OnClick).transform.SetParent(solar.option.transform, false);
            SolarTime = solar.slider = Slider("SolarSlider");
            SolarTime.transform.SetParent(solar.transform, false);
            SolarTime.maxValue = 24 * 3600;
            SolarTime.onValueChanged.AddListener(SolarTime.gameObject.AddComponent<SolarSlider>().OnValueChanged);
            Solar = Button<SolarSimulationModeButton>("SolarSimulationModeButton", null, b => b.OnClick);

            Aori = Button<AoriHoseiButton>("AoriHoseiButton", b => Set(b, "selectedColor", Selected), b => b.OnClick);
            Circle = Button<CircleMoveButton>("CircleMoveButton", b => { Set(b, "_SelectedColor", Selected); Set(b, "_MoveSpan", 2f); }, b => b.OnClick);
            Frames(2);
        }

        // A button object (Button, Image) with its behaviour; a press calls `click` as the scene's onClick would.
        static T Button<T>(string name, System.Action<T> fields, System.Func<T, UnityEngine.Events.UnityAction> click) where T : MonoBehaviour
        {
            var b = Make(name, fields, typeof(RectTransform), typeof(Button), typeof(Image));
            b.GetComponent<Button>().onClick.AddListener(click(b));
            return b;
        }

        static T Child<T>(Component parent) where T : Component
        {
            var label = new GameObject("Label", typeof(RectTransform), typeof(T));
            label.transform.SetParent(parent.transform, false);
            return label.GetComponent<T>();
        }

        // Loads the house (frames before and after, so the previous data file is no longer read).
        public static void Load(ViewerWorld world, HouseData house)
        {
            Ensure();
            ViewerWorld.Frames(10);
            world.Errors.Clear();
            Assert.True(world.Load(house.Write()), string.Join("\n", world.Errors));
            ViewerWorld.Frames(10);
        }

        public static void Press(Component c) => c.GetComponent<Button>().onClick.Invoke();

        public static T ModeButton<T>(DanmenMode mode) where T : Component =>
            DanmenModes.GetComponentsInChildren<DanmenToolButton>(true).First(b => b.Mode == mode).GetComponent<T>();

        public static Camera Eye => Camera.main;

        // Puts the main camera at `position` looking at `to`, with no move running and no perspective correction.
        public static void Place(Vector3 position, Vector3 to, float fov = 60)
        {
            ViewerWorld.RunUntil(() => !MainCamera.Instance.SmoothMove.IsActive());
            AoriHoseiMode.EnableAoriHosei(false);
            Eye.transform.SetPositionAndRotation(position, Quaternion.LookRotation(to - position));
            Eye.fieldOfView = fov;
        }

        public static bool MoveDone() => ViewerWorld.RunUntil(() => !MainCamera.Instance.SmoothMove.IsActive());

        // A camera.json entry.
        public static string Cam(VT type, string name, string position, string to, int order = 0, string floor = "", float angle = 60, bool aori = false) =>
            $"{{\"type\":{(int)type},\"name\":\"{name}\",\"position\":[{position}],\"to\":[{to}],\"up\":[0,1,0],\"viewing_angle\":{angle},\"aori\":{(aori ? "true" : "false")},\"order\":{order},\"floor_name\":\"{floor}\"}}";

        // Main view and front view from -Z, a bird's-eye view, a view from +X, two rooms (one with an angle out of range) and a user view.
        public static readonly string Cameras = "{\"InternalFloorOrder\":[\"1F\",\"2F\"],\"CameraSet\":[" + string.Join(",",
            Cam(VT.UserReg, "お気に入り", "1,1.5,1", "5,1.5,4", 0, "", 45, true),
            Cam(VT.Inside, "寝室", "2,4.5,2", "4,4.5,2", 0, "2F"),
            Cam(VT.Appearance, "外観上", "3,20,2.4", "3,0,2.5", 1),
            Cam(VT.Appearance, "外観右", "16,1.5,2.5", "3,1.5,2.5", 2),
            Cam(VT.Appearance, "外観正面", "3,1.5,-10", "3,1.5,2.5", 0),
            Cam(VT.Inside, "リビング", "2,1.5,2", "4,1.5,2", 0, "1F", 200),
            Cam(VT.MainVew, "メイン", "3,3,-12", "3,1.5,2.5")) + "]}";
    }
}
