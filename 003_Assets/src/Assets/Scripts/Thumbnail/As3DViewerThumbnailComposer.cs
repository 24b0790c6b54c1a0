/*
 * Loads a camera set from a zip, renders one texture per available camera, and shows them in a
 * main thumbnail plus the row of sub-thumbnails built by SharedThumbnail. A load only clears and
 * stores the set, so GenerateThumbnail must run afterwards for any texture to exist.
 * ApplyJsonCameraSetToData rebuilds the texture cache. ClearView and UpdateView then bind cameras
 * to thumbnails and raise ThumbnailListChanged. Floor navigation changes the set's current floor,
 * rebinds the sub-thumbnails and pops up the floor name. Main-camera moves go through
 * ThumbnailComposerLib.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	public class As3DViewerThumbnailComposer : SingletonMonoBehaviour<As3DViewerThumbnailComposer>, IThumbnailComposer
	{
		/// <summary>
		/// Null until a load succeeds and again after Clear; navigation methods return early while
		/// it is null, and the Get* accessors return null.
		/// </summary>
		public JsonCameraSet JsonCameraSet { get; private set; }
		
		[SerializeField]
		private ThumbnailImage _MainThumbnail = null;
		[SerializeField]
		private GameObject _PreviousButton = null;
		[SerializeField]
		private GameObject _NextButton = null;

		/// <summary>
		/// Maps each available camera to the RenderTexture rendered for it; the composer replaces
		/// the whole map on every rebuild instead of editing entries.
		/// </summary>
		private sealed class TexDictionary : Dictionary<JsonCamera, RenderTexture>
		{
			/// <summary>
			/// Shared instance returned when there is nothing to render; nothing here writes to it,
			/// so the release loop finds no textures in it.
			/// </summary>
			public static readonly TexDictionary Empty = new TexDictionary();

			public TexDictionary() { }
			/// <summary>
			/// ToDictionary throws ArgumentException if the same camera key appears twice.
			/// </summary>
			public TexDictionary(IEnumerable<KeyValuePair<JsonCamera, RenderTexture>> collection)
				: base(collection.ToDictionary(i => i.Key, i => i.Value))
			{
			}
			/// <summary>
			/// Returns Empty for a null set or one with no available cameras; otherwise renders
			/// every camera once. vposition and vto are read with .Value, so an available camera
			/// lacking either throws InvalidOperationException here.
			/// </summary>
			public static TexDictionary CreateFrom(JsonCameraSet jsonCameraSet, Vector2 thumbnailSize)
			{
				var cameras = jsonCameraSet?.GetAvailableCameras();
				if (cameras == null || cameras.Any() == false)
				{
					return Empty;
				}
				return new TexDictionary(cameras
					.Select(x =>
						new KeyValuePair<JsonCamera, RenderTexture>(
							x, ThumbnailImage.CreateTexture(
								thumbnailSize, x.vposition.Value, x.vto.Value, x.viewing_angle, x.aori))
					));
			}
		}

		/// <summary>
		/// Owned by this composer: every texture in it is released and destroyed before the map is
		/// replaced.
		/// </summary>
		private TexDictionary _TexInfos = TexDictionary.Empty;

		public event EventHandler<ThumbnailListChangedEventArgs> ThumbnailListChanged;

		/// <summary>
		/// Nothing is raised while no set is loaded, so listeners keep their last state after
		/// Clear. The three flags tell whether each view type has any available camera, which
		/// ThumbnailGroupButton uses to show or hide itself.
		/// </summary>
		private void InvokeThumbnailListChanged()
		{
			if (JsonCameraSet == null || ThumbnailListChanged == null)
			{
				return;
			}
			ThumbnailListChanged(this, new ThumbnailListChangedEventArgs(
				JsonCameraSet.ThumbnailListType,
				JsonCameraSet.ThumbnailListIndex,
				JsonCameraSet.ThumbnailListCount,
				JsonCameraSet.GetAvailableCameras(JsonCamera.ViewType.Appearance).Any(),
				JsonCameraSet.GetAvailableCameras(JsonCamera.ViewType.Inside).Any(),
				JsonCameraSet.GetAvailableCameras(JsonCamera.ViewType.UserReg).Any()
			));
		}

		/// <summary>
		/// Looked up through the SharedThumbnail singleton on every access; it is null before
		/// SharedThumbnail.Start has built its list.
		/// </summary>
		private List<ThumbnailImage> SubThumbnails => SingletonMonoBehaviour<SharedThumbnail>.Instance?.SubThumbnails;

		/// <summary>
		/// Rebinding on enable catches up on the view refresh that ApplyJsonCameraSetToData skips
		/// while the object is inactive.
		/// </summary>
		private void OnEnable()
		{
			ClearView();
		}

		private bool IsActive()
		{
			return this.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Renders nothing: _TexInfos stays empty from Clear until GenerateThumbnail runs.
		/// CreateViewPoint receives the sub-thumbnail count, or 0 when SharedThumbnail has not
		/// built its list yet.
		/// </summary>
		public void LoadFromZipResource(string zipPath, string fileName, Version dataVer)
		{
			Clear();
			JsonCameraSet = AccessData.FromJsonZipResource<JsonCameraSet>(zipPath, fileName)?
				.UpdateData(dataVer).CreateViewPoint(SubThumbnails?.Count ?? 0);
		}

		/// <summary>
		/// Same steps as LoadFromZipResource, but the zip is read from a file through
		/// AccessData.FromJsonZipFile.
		/// </summary>
		public void LoadFromZipFile(string zipPath, string fileName, Version dataVer)
		{
			Clear();
			JsonCameraSet = AccessData.FromJsonZipFile<JsonCameraSet>(zipPath, fileName)?
				.UpdateData(dataVer).CreateViewPoint(SubThumbnails?.Count ?? 0);
		}

		/// <summary>
		/// Disposes the set and drops the reference before the rebuild that follows.
		/// </summary>
		public void Clear()
		{
			JsonCameraSet?.Dispose();
			JsonCameraSet = null;
			// Runs with the set already null, so the old textures are released and the cache
			// becomes Empty.
			ApplyJsonCameraSetToData();
		}

		/// <summary>
		/// Call after a load: renders textures for the loaded set and, when active, rebinds the
		/// thumbnails.
		/// </summary>
		public void GenerateThumbnail()
		{
			ApplyJsonCameraSetToData();
		}

		private void ApplyJsonCameraSetToData()
		{
			// キャッシュをすべて破棄して、カメラ情報を再構築
			foreach (var tex in _TexInfos.Values)
			{
				if (tex != null)
				{
					// Release frees the texture's GPU memory and Destroy removes the object, so
					// replaced textures do not pile up across loads.
					tex.Release();
					Destroy(tex);
				}
			}
			// Texture size comes from the main thumbnail's RawImage and falls back to Vector2.zero
			// when the thumbnail or its image is missing.
			_TexInfos = TexDictionary.CreateFrom(JsonCameraSet, _MainThumbnail?.Image?.rectTransform.sizeDelta ?? Vector2.zero);

			// Inactive composers skip rebinding here; OnEnable does it when the object is shown
			// again.
			if (IsActive())
			{
				ClearView();
			}
		}

		private void ClearView()
		{
			// The main thumbnail always shows the set's start camera; with no set the camera is
			// null and the main thumbnail is hidden.
			JsonCamera currentCamera = JsonCameraSet?.GetStartViewCamera();

			SetCameraToThumbObject(_MainThumbnail, currentCamera, _TexInfos);
			UpdateView();
		}

		/// <summary>
		/// Shows the thumbnail only when the camera is non-null and has a cached texture; otherwise
		/// hides it, removes its texture and resets its stored pose. The fade is zeroed after
		/// SetImage, which sets it to one second, so rebinding does not animate.
		/// </summary>
		private static void SetCameraToThumbObject(ThumbnailImage obj, JsonCamera camera, TexDictionary texInfos)
		{
			if (obj == null)
			{
				return;
			}

			RenderTexture tex;
			if (camera != null && texInfos.TryGetValue(camera, out tex))
			{
				obj.gameObject.SetActive(true);
				obj.SetImage(tex);
				// Missing positions fall back to the origin and Vector3.forward here, unlike
				// CreateFrom, which requires both.
				obj.SetPosition(camera.vposition ?? Vector3.zero, camera.vto ?? Vector3.forward, camera.viewing_angle, camera.name);
				obj.SetAoriMode(camera.aori);
				obj.SetLabel(camera.name);

				obj.Button.SetFadeDuration(0.0f);
			}
			else
			{
				obj.gameObject.SetActive(false);
				obj.SetImage(null);
				obj.Clear();
			}
		}

		/// <summary>
		/// Binds sub-thumbnail i to camera i of the current floor. For example, 5 sub-thumbnails
		/// and a floor of 3 cameras show 3 and hide 2, and cameras beyond the sub-thumbnail count
		/// are not shown.
		/// </summary>
		private void UpdateView()
		{
			// サブサムネイルの数だけ特定の座標をあらわすサムネイルを表示
			if (SubThumbnails != null && SubThumbnails.Count > 0)
			{
				// With no set the floor is an empty array, so the loop hides every sub-thumbnail.
				var currentFloor = JsonCameraSet?.CurrentFloor() ?? new JsonCamera[0];
				for (int i = 0; i < SubThumbnails.Count; i++)
				{
					var thumbnails = SubThumbnails[i];
					JsonCamera cam = i < currentFloor.Length ? currentFloor[i] : null;

					SetCameraToThumbObject(thumbnails, cam, _TexInfos);
				}
			}


			// Raised even when there are no sub-thumbnails, so indicators and group buttons still
			// update.
			InvokeThumbnailListChanged();
		}

		/// <summary>
		/// Steps to the next floor, rebinds the sub-thumbnails and raises the list event, then pops
		/// up the new floor name; the main thumbnail is not rebound.
		/// </summary>
		public void ChangeToNextThambnail()
		{
			if (JsonCameraSet == null)
			{
				return;
			}
			JsonCameraSet.NextFloor();
			UpdateView();
			SingletonMonoBehaviour<MessagePopup>.Instance.Play(JsonCameraSet?.CurrentFloorName());
		}

		/// <summary>
		/// Same sequence as ChangeToNextThambnail, stepping back one floor.
		/// </summary>
		public void ChangeToPreviousThambnail()
		{
			if (JsonCameraSet == null)
			{
				return;
			}
			JsonCameraSet.PreviousFloor();
			UpdateView();
			SingletonMonoBehaviour<MessagePopup>.Instance.Play(JsonCameraSet?.CurrentFloorName());
		}
		
		/// <summary>
		/// Jumps to the floor for viewType through SpecificFloor; ThumbnailGroupButton.Activate
		/// calls this.
		/// </summary>
		public void ChangeToThumbnail(JsonCamera.ViewType viewType)
		{
			if (JsonCameraSet == null)
			{
				return;
			}
			JsonCameraSet.SpecificFloor(viewType);
			UpdateView();
			SingletonMonoBehaviour<MessagePopup>.Instance.Play(JsonCameraSet?.CurrentFloorName());
		}

		public JsonCamera GetStartViewCamera()
		{
			return JsonCameraSet?.GetStartViewCamera();
		}

		public JsonCamera GetFrontViewCamera()
		{
			return JsonCameraSet?.GetFrontViewCamera();
		}

		public JsonCamera GetMainInsideViewCamera()
		{
			return JsonCameraSet?.GetMainInsideViewCamera();
		}

		/// <summary>
		/// Returns false without moving when camera is null.
		/// </summary>
		public bool MoveMainCamera(JsonCamera camera, bool directMove)
		{
			return Thumbnail.ThumbnailComposerLib.MoveMainCamera(camera, directMove);
		}

		/// <summary>
		/// Returns whether a matching camera was found and the camera moved.
		/// </summary>
		public bool MoveMainCameraToGaikanThumbnail(Vector3 dir, bool directMove)
		{
			// Searches only Appearance cameras from GetCameras, not only the available ones; with
			// no set the list is empty and the result is false.
			return Thumbnail.ThumbnailComposerLib.MoveMainCameraToGaikanThumbnail(dir, directMove,
				JsonCameraSet?.GetCameras(JsonCamera.ViewType.Appearance) ?? Enumerable.Empty<JsonCamera>());
		}

		#region IThumbnailComposer

		/// <summary>
		/// This member and the VR methods below throw NotSupportedException in this composer, so
		/// callers must not use them here.
		/// </summary>
		public IThumbnailComposer.Mode currentVRThumbnailMode { get { throw new System.NotSupportedException("currentVRThumbnailMode"); } }

		public IThumbnailComposer.ViewType currentVRViewType { get { throw new System.NotSupportedException("currentVRViewType"); } }


		public void ChangeToNextVRThambnail()
		{
			throw new System.NotSupportedException("ChangeToNextVRThambnail");
		}

		public void ChangeToPreviousVRThambnail()
		{
			throw new System.NotSupportedException("ChangeToPreviousVRThambnail");
		}

		public void CurrentVRThumbnail()
		{
			throw new System.NotSupportedException("CurrentVRThumbnail");
		}

		public void ChangeToSpecificVRThumbnail(string key)
		{
			throw new System.NotSupportedException("ChangeToSpecificVRThumbnail");
		}

		public void ChangeColorChangeVRThumnbail()
		{
			throw new System.NotSupportedException("ChangeColorChangeVRThumnbail");
		}

		public void ChangeSolarSimulationVRThumbnail()
		{
			throw new System.NotSupportedException("ChangeSolarSimulationVRThumbnail");
		}

		public void ResetVRThumbnailMode()
		{
			throw new System.NotSupportedException("ResetVRThumbnailMode");
		}
		#endregion IThumbnailComposer
	}
}
