/*
 * Reads and applies the main camera's viewpoint while keeping the vertical-correction state. The
 * viewpoint stores the correction flag so that MoveCamera can restore it before moving.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public static class CameraOperation
	{
		public class ViewPoint
		{
			public Vector3 position;
			public Vector3 to;
			public Vector3 up;
			public float viewing_angle;
			public bool aori;
		}

		/// <summary>
		/// The forward vector is read with correction off, so it includes the real pitch. "to" is
		/// one unit ahead along it.
		/// </summary>
		public static ViewPoint GetCurrentViewPoint()
		{
			var main_camera = Camera.main;
			bool aori = AoriHoseiMode.IsAoriEnabled();
			AoriHoseiMode.EnableAoriHosei(false);
			var forward = main_camera.transform.forward;
			AoriHoseiMode.EnableAoriHosei(aori);

			return new ViewPoint()
			{
				position = main_camera.transform.position,
				to = main_camera.transform.position + forward,
				up = main_camera.transform.up,
				viewing_angle = main_camera.fieldOfView,
				aori = aori,
			};
		}

		/// <summary>
		/// Only the height changes. The target moves by the same offset, so the view direction is
		/// kept.
		/// </summary>
		public static void MoveCameraHeight(float height, bool directMove)
		{
			var cur_viewpoint = GetCurrentViewPoint();
			var diff = cur_viewpoint.to - cur_viewpoint.position;

			var pos = cur_viewpoint.position;
			pos.y = height;
			cur_viewpoint.position = pos;
			cur_viewpoint.to = pos + diff;

			MoveCamera(cur_viewpoint, directMove);
		}

		public static void MoveCamera(ViewPoint viewpoint, bool directMove)
		{
			// The stored correction state is applied before the move starts.
			AoriHoseiMode.EnableAoriHosei(viewpoint.aori);
			if (directMove)
			{
				Utils.SingletonMonoBehaviour<MainCamera>.Instance.SmoothMove.DirectMove(viewpoint.position, viewpoint.to, viewpoint.viewing_angle);
			}
			else
			{
				Utils.SingletonMonoBehaviour<MainCamera>.Instance.SmoothMove.StartMove(viewpoint.position, viewpoint.to, viewpoint.viewing_angle, () => { });
			}
		}
	}
}
