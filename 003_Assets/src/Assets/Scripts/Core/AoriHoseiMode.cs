/*
 * Applies vertical perspective correction to a camera. The pitch is rotated out so the camera is
 * level, and the projection window is shifted up or down to keep the framing. Static fields hold
 * the on/off state, the accumulated shift and the window center. Turning the mode off uses that
 * center to rotate the pitch back. Camera getters and setters switch the correction off around
 * their work and back on afterwards, so callers read and write the unshifted pose.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core{
	public static class AoriHoseiMode{
		/// <summary>
		/// Shared mode flag. CameraOperation reads and sets it through IsAoriEnabled and
		/// EnableAoriHosei.
		/// </summary>
		static bool isAoriMode;

		/// <summary>
		/// Sum of the vertical shifts at the near plane, in world units, added by each AoriHosei
		/// call.
		/// </summary>
		static float totalHosei = 0.0f;
	    /// <summary>
	    /// Center of the shifted window. Because the window is symmetric around totalHosei, this
	    /// equals totalHosei.
	    /// </summary>
	    static float aoriCenter = 0f; 

		static readonly string ACTIVATE_MESSAGE = "あおり補正\nON";
		static readonly string INACTIVATE_MESSAGE = "あおり補正\nOFF";

		public static void ResetAoriParameter()
		{
		    totalHosei = 0f;
		    aoriCenter = 0;
		}

		public static bool IsAoriEnabled(){ return isAoriMode; }
		
		public static void SwitchAoriMode(){
			// Does nothing until the scene data is ready.
			if (!Utils.SingletonMonoBehaviour<Main>.Instance.IsReadySceneData)
				return;
			EnableAoriHosei(!isAoriMode);

			if (isAoriMode) {
				Utils.SingletonMonoBehaviour<MessagePopup>.Instance.Play (ACTIVATE_MESSAGE, 1f);
			} else {
				Utils.SingletonMonoBehaviour<MessagePopup>.Instance.Play (INACTIVATE_MESSAGE, 1f);
			}
		}

		public static void EnableAoriHosei(bool isEnable) { 
			// Calling with the current state is a no-op, so the off/on pairs in the getters never
			// rotate twice.
			if (isAoriMode == isEnable)
				return;
			
			var mainCamera = Camera.main;

			isAoriMode = isEnable;
			if (isAoriMode){
				ResetAoriParameter();
				// Example: with a pitch of 10°, the camera is turned back by 10° to level.
				// AoriHosei then receives -0.1745 rad, which shifts the window down by
				// near·tan(10°).
				var eulerX = mainCamera.transform.localEulerAngles.x;
			    var radianX = (MathLib.Deg360To180(eulerX)) * Mathf.Deg2Rad;

                mainCamera.transform.RotateAround(mainCamera.transform.position, mainCamera.transform.right, -eulerX);
				AoriHosei (mainCamera, -radianX);
			} else {
			    mainCamera.ResetProjectionMatrix();
                // Restores the pitch from aoriCenter. A center of -0.053 with near 0.3 gives atan2
                // ≈ -10°, so the camera is rotated by +10°.
                mainCamera.transform.RotateAround(mainCamera.transform.position, mainCamera.transform.right, -AoriAngleRad() * Mathf.Rad2Deg);
            }
		}

		public static Vector3 GetCameraPosition() { 
			return Camera.main.transform.position;
		}

		public static Quaternion GetCameraRotation(){
			bool isAoriEnabled = IsAoriEnabled();  // エクスポート準備中待ちの時にあおり補正が掛かってると正確に値が取れないので、標準状態にする
			if(isAoriEnabled) EnableAoriHosei(false);

			var rot = Camera.main.transform.rotation;
			
			if(isAoriEnabled) EnableAoriHosei(true);
			return rot; 
		}

		public static float GetCameraFieldOfView(){
			return Camera.main.fieldOfView; 
		}

		/// <summary>
		/// The pose is applied with correction off, so the rotation is taken as the real one.
		/// Re-enabling then levels the camera and rebuilds the shift for the new pitch.
		/// </summary>
		public static void SetCameraTransform(Vector3 position, Quaternion rotation, float fieldOfView){
			bool isAoriEnabled = IsAoriEnabled();
			if(isAoriEnabled) EnableAoriHosei(false);

			Camera.main.transform.SetPositionAndRotation(position, rotation);
			Camera.main.fieldOfView = fieldOfView;

			if(isAoriEnabled) EnableAoriHosei(true);
		}
	

		/// <summary>
		/// Adds to the current shift instead of replacing it. The sign of the angle is flipped when
		/// not in inside mode.
		/// </summary>
		public static void TransformWithAori(float degree, bool isInsideMode){
			if (isInsideMode) {
				AoriHosei (Camera.main, degree * Mathf.Deg2Rad);
			} else {
				AoriHosei (Camera.main, -degree * Mathf.Deg2Rad);
			}
		}

		/// <summary>
		/// One-off render: the shift is computed from the current pitch alone, not from totalHosei,
		/// and the projection is reset after the texture is captured.
		/// </summary>
		public static RenderTexture CreateAoriViewTexture(Camera camera, int width, int height){
            var eulerX = camera.transform.localEulerAngles.x;
		    var radianX = MathLib.Deg360To180(eulerX) * Mathf.Deg2Rad;
		    var offset = camera.nearClipPlane * Mathf.Tan(-radianX);

            camera.transform.RotateAround(camera.transform.position, camera.transform.right, -eulerX);

		    float t, b;
            camera.projectionMatrix = AoriHoseiCalculate(camera, offset, out t, out b);

			var texture = camera.CreateCameraViewTexture(width, height);

			camera.ResetProjectionMatrix ();

			return texture;	
		}

		static void AoriHosei(Camera camera_component, float radian){
		    // Example: near 0.3 and 0.1 rad adds 0.3·tan(0.1) ≈ 0.030 to totalHosei.
		    var hosei = camera_component.nearClipPlane * Mathf.Tan(radian);
            totalHosei += hosei;

		    float top, bottom;
			camera_component.projectionMatrix  = AoriHoseiCalculate(camera_component, totalHosei, out top, out bottom);

		    aoriCenter = (bottom + top) / 2f;
		}

        /// <summary>
        /// Builds an off-axis perspective matrix. The vertical window is the normal
        /// ±near·tan(fov/2), moved by hosei. Example: fov 60°, near 0.3, hosei 0.1 gives bottom
        /// -0.073 and top 0.273, so shiftY = 0.2/0.346 ≈ 0.58.
        /// </summary>
        static Matrix4x4 AoriHoseiCalculate(Camera camera_component, float hosei, out float top, out float bottom)
        {
            var displayRect = new Vector2(Screen.width * camera_component.rect.width, Screen.height * camera_component.rect.height);

            var fieldOfVeiw = camera_component.fieldOfView;
            var near = camera_component.nearClipPlane;
            var far = camera_component.farClipPlane;

            // This is height over width, the inverse of Camera.aspect, so dividing by it below
            // gives the horizontal extent.
            var aspect = 1f * displayRect.y / displayRect.x;


            //  オリジナルのMatrix
            bottom = Mathf.Tan(-fieldOfVeiw * 0.5f * Mathf.Deg2Rad) * near + hosei;
            top = Mathf.Tan(fieldOfVeiw * 0.5f * Mathf.Deg2Rad) * near + hosei;

            // The horizontal window stays centered, so shiftX is always 0.
            var nearBottom = -(top - bottom) / aspect / 2.0f;
            var nearTop = (top - bottom) / aspect / 2.0f;

            var a = 2.0f * near / (nearTop - nearBottom);
            var b = 2.0f * near / (top - bottom);

            var shiftX = (nearTop + nearBottom) / (nearTop - nearBottom);
            var shiftY = (top + bottom) / (top - bottom);

            var c = -(far + near) / (far - near);
            var d = -(2.0f * far * near) / (far - near);

            var e = -1.0f;


            return new Matrix4x4
            {
                [0, 0] = a,
                [0, 1] = 0,
                [0, 2] = shiftX,
                [0, 3] = 0,
                [1, 0] = 0,
                [1, 1] = b,
                [1, 2] = shiftY,
                [1, 3] = 0,
                [2, 0] = 0,
                [2, 1] = 0,
                [2, 2] = c,
                [2, 3] = d,
                [3, 0] = 0,
                [3, 1] = 0,
                [3, 2] = e,
                [3, 3] = 0
            };
        }

	    static float AngleToDistance(float radian)
	    {
            return Camera.main.nearClipPlane * Mathf.Tan(radian);
	    }
		/// <summary>
		/// Turns the window center back into an angle, undoing near·tan(angle) for a single shift.
		/// </summary>
		static float AoriAngleRad()
		{
		    return Mathf.Atan2(aoriCenter, Camera.main.nearClipPlane);
		}
	}
}
