/*
 * Estimates the physical screen diagonal in inches from Unity's pixel size and dpi, and logs the
 * inputs. A separate Android path reads xdpi and ydpi from the platform DisplayMetrics through JNI
 * and averages them.
 */
using DebugWindow;
using UnityEngine;

namespace Assets.Scripts.Platform.Device
{
    public static class DisplayInfo
    {
        /// <summary>
        /// 表示領域サイズをインチに変換して返す
        /// </summary>
        public static float GetSizeByInch()
        {
            var dpi = Screen.dpi;
            var widthSize = Screen.width / dpi;
            var heightSize = Screen.height / dpi;

            // Pythagoras on the inch sizes: 1080 by 1920 pixels at 400 dpi gives 2.7 by 4.8
            // inches, about 5.51 inches diagonal.
            var sizeByInch = Mathf.Sqrt(Mathf.Pow(widthSize, 2) + Mathf.Pow(heightSize, 2));

            Logging.Debug("Screen Resolution: " + Screen.currentResolution.ToString());
            Logging.Debug(string.Format("Screen dpi = {0}", dpi));
            Logging.Debug("Screen Size by inch = " + sizeByInch.ToString());
            return sizeByInch;
        }

        private static float AndroidDeviceDpi()
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var metrics = new AndroidJavaObject("android.util.DisplayMetrics");
            var display = activity.Call<AndroidJavaObject>("getWindowManager").Call<AndroidJavaObject>("getDefaultDisplay");
            display.Call("getMetrics", new object[] { metrics });
            var xdpi = metrics.Get<float>("xdpi");
            var ydpi = metrics.Get<float>("ydpi");

            // Averages the horizontal and vertical densities; for example, 400 and 402 give 401.
            return (xdpi + ydpi) * 0.5f;
        }
    }
}
