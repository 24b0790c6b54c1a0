/*
 * Button for one camera view type. It subscribes to the composer's list-change event and hides
 * itself when the loaded set has no camera of its type. Its label turns orange when its type is
 * the current one, and Activate asks the composer to jump to that type.
 */
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	public sealed class ThumbnailGroupButton : MonoBehaviour
	{
		[SerializeField]
		private JsonCamera.ViewType _GroupType = JsonCamera.ViewType.Appearance;

		private static readonly Color OrangeColor = new Color(1f, 0.6470588f, 0.0f);

		/// <summary>
		/// Resolved through the singleton on every access.
		/// </summary>
		private IThumbnailComposer _ThumbnailComposer => SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance;


		private void Start()
		{
			if (IsReady() == false)
			{
				return;
			}

			_ThumbnailComposer.ThumbnailListChanged += ThumbnailListChanged;
		}

		private void OnDestroy()
		{
			if (_ThumbnailComposer == null)
			{
				return;
			}

			_ThumbnailComposer.ThumbnailListChanged -= ThumbnailListChanged;
		}

		private void ThumbnailListChanged(object sender, ThumbnailListChangedEventArgs e)
		{
			bool hasCamera = e.HasView(_GroupType);

			// The subscription stays active while the button is hidden, so a later event can show
			// it again.
			gameObject.SetActive(hasCamera);
			if (hasCamera)
			{
				// A null ViewType never equals _GroupType, so the label is white in that case.
				var color = _GroupType == e.ViewType ? OrangeColor : Color.white;
				GetComponentInChildren<TextMeshProUGUI>().color = color;
			}
		}

		/// <summary>
		/// Logs an error and returns false when no composer instance exists.
		/// </summary>
		private bool IsReady()
		{
			string reason = _ThumbnailComposer == null ? "no ThumbnailComposer" : null;
			if (reason != null)
			{
				DebugWindow.Logging.Error("ThumbnailGroupButton is not ready: " + reason);
			}
			return reason == null;
		}

		public void Activate()
		{
			if (IsReady() == false)
			{
				return;
			}
			_ThumbnailComposer.ChangeToThumbnail(_GroupType);
		}
	}
}
