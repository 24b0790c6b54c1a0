/*
 * Asks an Android Java plugin through JNI whether a runtime permission is granted. CheckPermission
 * turns the FunctionType into the name of a request-code constant and reads that int from the
 * plugin's constants class. It then calls the static CheckPermission method on the activity class,
 * passing the code, the permission string, and the Unity object and method names the plugin is
 * given for its callback.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Platform.SystemSettings
{
    public class RuntimePermission
    {
        public static readonly string PERMISSION_CAMERA = "android.permission.CAMERA";
        public static readonly string PERMISSION_WRITE_EXTERNAL_STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";

        static readonly string MainActivity = "jp.co.cpu.android.plugin.UnityPlayerActivityEx";
        static readonly string Constants = "jp.co.cpu.android.plugin.Constants";

        private static AndroidJavaObject GetActivity()
        {
            // Returns an AndroidJavaClass, which derives from AndroidJavaObject, so CallStatic
            // below calls a static method of that class.
            return new AndroidJavaClass(MainActivity);
        }
        private static AndroidJavaClass GetConstants()
        {
            return new AndroidJavaClass(Constants);
        }

        public enum FunctionType
        {
            /// <summary>
            /// ANY is not handled by CheckPermission; passing it throws NotSupportedException.
            /// </summary>
            ANY = 0,
            QR_CODE,         //QRコード取得
            SCREEN_CAPTURE,  //スクリーンキャプチャ（保存処理）
        }
        public static bool CheckPermission(
            string permission,
            FunctionType type,
            string cb_objectname,
            string cb_functionname)
        {
            // The using declarations dispose both JNI wrappers when the method returns, including
            // when it throws.
            using var activity = GetActivity();
            using var constants = GetConstants();

            string reqcode_name = null;
            if (type == FunctionType.QR_CODE)
            {
                reqcode_name = "REQUEST_QR_PERMISSION_REQUEST";
            }
            else if (type == FunctionType.SCREEN_CAPTURE)
            {
                reqcode_name = "REQUEST_CAPTURE_PERMISSION_REQUEST";
            }
            else
            {
                throw new NotSupportedException();
            }

            // Reads the static int field whose name was chosen above, for example
            // REQUEST_QR_PERMISSION_REQUEST for QR_CODE.
            var REQUEST_CYCLE = constants.GetStatic<int>(reqcode_name);
            // Returns whatever bool the Java method returns; the callback object and method names
            // are passed through unchanged.
            bool hasPermission = activity.CallStatic<bool>(
                "CheckPermission",
                REQUEST_CYCLE,
                permission,
                cb_objectname,
                cb_functionname);

            return hasPermission;
        }
    }

}
