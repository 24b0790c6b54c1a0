/*
 * Renders a thumbnail from a given pose with a dedicated camera. The camera's viewport is fitted
 * to the thumbnail's aspect ratio, and the scene sun is swapped for the thumbnail light only for
 * the duration of the render.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	public class ThumbnailCamera : SingletonMonoBehaviour<ThumbnailCamera>
	{
		/// <summary>
		/// Fetched with GetComponent on every access.
		/// </summary>
		public Camera Camera
		{
			get { return GetComponent<Camera>(); }
		}

		public RenderTexture CreateViewTexture(Vector3 position, Quaternion rotation, float fieldOfView, int width, int height, bool aori)
		{
			Camera.transform.position = position;
			Camera.transform.rotation = rotation;
			Camera.fieldOfView = fieldOfView;

			// Compares the height/width ratio of the thumbnail with the screen's and stretches the
			// camera rect beyond 0..1 on one axis, centred. Example: 200x200 on a 1920x1080 screen
			// gives 1.0 > 0.5625, r ≈ 1.78, rect y ≈ -0.39, height ≈ 1.78.
			float screenRatioHeight = (float)height / width;
			float screenRatioWidth = (float)Screen.height / Screen.width;
			if (screenRatioHeight > screenRatioWidth)
			{
				// サムネイル：縦
				var r = screenRatioHeight / screenRatioWidth;
				Camera.rect = new Rect(0f, (1f - r) * .5f, 1f, r);
			}
			else
			{
				// サムネイル：横
				var r = screenRatioWidth / screenRatioHeight;
				Camera.rect = new Rect((1f - r) * .5f, 0f, r, 1f);
			}

			// The finally block restores the scene sun and turns the thumbnail light off even when
			// rendering throws.
			try
			{
				SingletonMonoBehaviour<SunLight>.Instance.Light.enabled = false;
				SingletonMonoBehaviour<ThumbnailSunLight>.Instance.Light.enabled = true;
				if (aori)
				{
					return AoriHoseiMode.CreateAoriViewTexture(Camera, width, height);
				}
				else
				{
					return Camera.CreateCameraViewTexture(width, height);
				}
			}
			finally
			{
				SingletonMonoBehaviour<SunLight>.Instance.Light.enabled = true;
				SingletonMonoBehaviour<ThumbnailSunLight>.Instance.Light.enabled = false;
			}
		}
	}
}
