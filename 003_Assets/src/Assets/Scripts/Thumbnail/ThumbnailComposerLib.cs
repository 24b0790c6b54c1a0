/*
 * Moves the main camera to a stored camera's view through CameraOperation.MoveCamera. The target
 * is either a given camera or the first Appearance camera that matches an arrow direction. Both
 * methods return false when there is no target and true after issuing the move.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	internal static class ThumbnailComposerLib
	{
		public static bool MoveMainCamera(JsonCamera camera, bool directMove)
		{
			if (camera == null)
			{
				return false;
			}
			// vposition, vto and vup are read with .Value, so a camera missing any of them throws
			// here.
			CameraOperation.MoveCamera(new CameraOperation.ViewPoint
			{
				position = camera.vposition.Value,
				to = camera.vto.Value,
				up = camera.vup.Value,
				viewing_angle = camera.viewing_angle,
				aori = camera.aori
			}, directMove);
			return true;
		}

		public static bool MoveMainCameraToGaikanThumbnail(Vector3 dir, bool directMove, IEnumerable<JsonCamera> gaikanCameras)
		{
			// 矢印の向きをHDirection、もしくは『エリア全体ビュー』に変換
			dir.Normalize();
			// A normalized y below -0.5 picks the first camera whose IsBirdEye is true and turns
			// aori off. Otherwise the first camera whose eye vector has the same HDirection wins.
			// Example: (0,-1,1) normalizes to y ≈ -0.71, so the IsBirdEye search is used.
			var hasBirdEye = dir.y < -0.5f;
			JsonCamera camera;
			if (hasBirdEye)
			{
				camera = gaikanCameras.FirstOrDefault(i => i.IsBirdEye());
			}
			else
			{
				var hDir = dir.ToHDirection();
				camera = gaikanCameras.FirstOrDefault(i => i.GetEyeVector().ToHDirection() == hDir);
			}


			if (camera == null)
			{
				return false;
			}
			CameraOperation.MoveCamera(new CameraOperation.ViewPoint()
			{
				position = camera.vposition.Value,
				to = camera.vto.Value,
				up = camera.vup.Value,
				viewing_angle = camera.viewing_angle,
				aori = hasBirdEye == false
			}, directMove);
			return true;
		}
	}
}
