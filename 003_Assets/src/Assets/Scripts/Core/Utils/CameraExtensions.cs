/*
 * Renders a camera, optionally preceded by a background camera, into a new RenderTexture of the
 * requested size with a 24-bit depth buffer. Each overload saves the cameras' targetTexture,
 * points them at the new texture, calls Render, then restores the saved targets.
 * RenderTexture.active is left pointing at the new texture, and the caller receives that texture.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Core.Utils
{
    internal static class CameraExtensions
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static RenderTexture CreateCameraViewTexture(
            this Camera camera,
            Camera bgCamera,
            int width,
            int height)
        {
            RenderTexture _screenShot = new RenderTexture(width, height, 24);

            if (bgCamera == null)
            {
                DebugWindow.Logging.Debug("Background Camera is NULL");
                // Without a background camera the work passes to the single-camera overload, which
                // builds its own texture and returns it.
                _screenShot = camera.CreateCameraViewTexture(width, height);
                return _screenShot;
            }

            RenderTexture currentTexture = camera.targetTexture;
            RenderTexture targetTexture = bgCamera.targetTexture;
            
            RenderTexture.active = _screenShot;

            bgCamera.targetTexture = _screenShot;
            camera.targetTexture = _screenShot;

            // The background camera renders first, so the main camera's output is drawn into the
            // same texture after it.
            bgCamera.Render();
            camera.Render();

            bgCamera.targetTexture = targetTexture;
            camera.targetTexture = currentTexture; 
            return _screenShot;
        }

        public static RenderTexture CreateCameraViewTexture(
            this Camera camera,
            int width,
            int height)
        {
            RenderTexture _screenShot =
                new RenderTexture(width, height, 24);

            RenderTexture _currentTexture = camera.targetTexture;

            camera.targetTexture = _screenShot;
            RenderTexture.active = _screenShot;

            camera.Render();

            camera.targetTexture = _currentTexture;
            return _screenShot;
        }
    }
}
