/*
 * Helpers for tests that reach outside the frame loop: a real-time wait that keeps frames running,
 * lookup of named dialogs, a throwaway JPEG on disk, and wrappers that hand a one-frame idle step
 * to the shared HelperDialog. PhotoScene builds the objects the photo-wall scripts expect and
 * wires their private fields by reflection. Its Dispose leaves photo-wall mode, destroys those
 * objects and clears two singletons. It also switches the base field on and sets the main camera's
 * clear flags back to skybox.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Scripts;
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.PhotoWall;
using Assets.Scripts.Platform.Storage;
using UnityEngine;
using UnityEngine.UI;
using Tests.Shared;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // Extends the kit for the jobs at the viewer's edge: waiting on real time, dialogs, the file-access helper's dialog.
    static class Edge
    {
        // Runs frames until the condition holds or the seconds are spent (HTTP and the helper take real time).
        public static bool Wait(Func<bool> done, double seconds = 30)
        {
            // The condition is checked before each frame, with a 5 ms sleep between rounds so work
            // in other threads or processes can progress. With the default of 30 seconds, a
            // condition that never holds costs about 30 seconds of frames.
            for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < seconds; Thread.Sleep(5)) { if (done()) return true; Frames(1); }
            // One last check after the time is spent, so a condition met on the final frame still
            // counts.
            return done();
        }

        // The open CommonDialog whose object has this name (the scripts name their dialogs), or null.
        public static CommonDialog Dialog(string name) => GameObject.Find(name)?.GetComponent<CommonDialog>();

        public static string Jpeg(int width, int height)
        {
            // A new GUID on each call keeps repeated calls from writing over each other's file;
            // the caller is left to delete it.
            var path = Path.Combine(Path.GetTempPath(), "photo_" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var bmp = new System.Drawing.Bitmap(width, height))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.SkyBlue);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return path;
        }

        // The helper's dialog that the viewer started, driven by the shared HelperDialog while frames run.
        static readonly Action Frame = () => Frames(1);
        /// <summary>
        /// Each wait inside HelperDialog runs one frame, so the viewer keeps updating while the
        /// helper's window is looked for or typed into.
        /// </summary>
        public static string HelperWindow(string title) => HelperDialog.Find(title, idle: Frame);
        public static bool EnterFileName(string window, string path) => HelperDialog.EnterFileName(window, path, Frame);
        public static bool CancelDialog(string window) => HelperDialog.Cancel(window, Frame);
    }

    // The photo wall's part of the scene, made fresh for each test and destroyed after.
    sealed class PhotoScene : IDisposable
    {
        public readonly Camera BackgroundCamera;
        public readonly GameObject OptionButton = new GameObject("OptionButton"), EditToolButtons = new GameObject("EditToolButtons"), Canvas;
        public readonly Image Photo;
        public readonly PhotoWallOperation Operation;
        public readonly PhotoWallButton WallButton;
        public readonly PhotoEditButton EditButton;
        public readonly BackgroundEditReset Reset;
        public readonly Button PhotoButton;

        public PhotoScene()
        {
            EnsureMainCamera();
            if (BaseField.Instance == null) Make<BaseField>("BaseField");
            BaseField.Instance.StatusChange(true);
            BackgroundCamera = new GameObject("BackgroundCamera").AddComponent<Camera>();
            Canvas = new GameObject("BackgroundCanvas", typeof(Canvas));
            var photo = new GameObject("Photo", typeof(RectTransform), typeof(Image));
            // Components added to an inactive object do not run Awake or OnEnable until it is
            // activated, so the private camera fields below are set before these scripts first
            // run.
            photo.SetActive(false);
            photo.transform.SetParent(Canvas.transform, false);
            photo.transform.position = new Vector3(0, 0, 10);
            foreach (var t in new[] { typeof(BackgroundImageChange), typeof(ImageRestting), typeof(ImageExpansion), typeof(ImageRotation), typeof(ImageTranslation) }) photo.AddComponent(t);
            Set(photo.GetComponent<ImageRotation>(), "BackgroundCam", BackgroundCamera);
            Set(photo.GetComponent<ImageTranslation>(), "BackgroundCam", BackgroundCamera);
            photo.SetActive(true);
            Photo = photo.GetComponent<Image>();
            var wallButton = new GameObject("PhotoWallButton", typeof(Image), typeof(Button));
            // Kept inactive, so PhotoWallButton first runs only after PhotoWallOperation has been
            // made and wired to this button.
            wallButton.SetActive(false);
            WallButton = wallButton.AddComponent<PhotoWallButton>();
            Operation = Make<PhotoWallOperation>("PhotoWallOperation", o =>
            {
                Set(o, "BackgroundCamera", BackgroundCamera); Set(o, "BackgroundButton", wallButton.GetComponent<Button>());
                Set(o, "optionButton", OptionButton); Set(o, "EditToolButtons", EditToolButtons); Set(o, "photo", Photo);
            });
            wallButton.SetActive(true);
            var paramField = new GameObject("ParamField");
            // Inactive, so its private text and image fields are filled in before
            // ParamFieldOperation can start.
            paramField.SetActive(false);
            var op = paramField.AddComponent<ParamFieldOperation>();
            Set(op, "PhotoWallImage", Photo);
            foreach (var f in new[] { "PhotoWallPXparam", "PhotoWallPYparam", "PhotoWallRparam", "PhotoWallSparam" }) Set(op, f, new GameObject(f).AddComponent<Text>());
            EditButton = Make<PhotoEditButton>("PhotoEditButton", b => Set(b, "ParamField", paramField), typeof(Image));
            Reset = Make<BackgroundEditReset>("BackgroundEditReset");
            PhotoButton = new GameObject("PhotoButton").AddComponent<Button>();
            // Clicks on the photo button go to the file-access helper's picture picker, whose
            // dialog the Edge helpers above can find and drive.
            PhotoButton.onClick.AddListener(FileAccessForWin.Instance.SelectFilePic);
            // Two frames let the new components run their start-up before the test uses them.
            Frames(2);
        }

        public void Dispose()
        {
            // Leaving photo-wall mode through its own button lets the scripts undo their changes
            // before their objects are destroyed.
            if (Operation.isOn) WallButton.OnClick();
            foreach (var o in new UnityEngine.Object[] { BackgroundCamera.gameObject, OptionButton, EditToolButtons, Canvas, WallButton.gameObject, Operation.gameObject,
                EditButton.gameObject, (GameObject)Get(EditButton, "ParamField"), Reset.gameObject, PhotoButton.gameObject }) UnityEngine.Object.Destroy(o);
            // The scene's singletons go with it, as when a Unity scene unloads: later loads must not reach the destroyed ones.
            foreach (var c in new Component[] { Operation, EditButton })
                typeof(SingletonMonoBehaviour<>).MakeGenericType(c.GetType()).GetProperty("Instance").SetValue(null, null);
            // Puts the shared field and the main camera into a known state, on and clearing to
            // skybox, for the next test.
            BaseField.Instance.StatusChange(true);
            MainCamera.Instance.Camera.clearFlags = CameraClearFlags.Skybox;
            // Destroy takes effect at the end of the frame, so one frame completes the removal
            // before the next test runs.
            Frames(1);
        }
    }
}
