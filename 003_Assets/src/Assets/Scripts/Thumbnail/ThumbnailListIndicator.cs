/*
 * Text label showing the position in the thumbnail list as index/count, refreshed whenever the
 * composer raises ThumbnailListChanged.
 */
using Assets.Scripts.Core.Utils;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	public sealed class ThumbnailListIndicator : MonoBehaviour
	{
		private IThumbnailComposer _ThumbnailComposer => SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance;

		private TextMeshProUGUI GetTextInstance()
		{
			return GetComponent<TextMeshProUGUI>();
		}

		private void Start()
		{
			// Without a composer at Start it never subscribes and keeps its initial text.
			if (_ThumbnailComposer == null)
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
			var target = GetTextInstance();
			if (target)
			{
				// ListIndex is 0-based, so index 2 of 5 shows 3/5; a count of 0 shows -/- whatever
				// the index.
				target.text = e.ListCount == 0 ? "-/-" :
					$"{e.ListIndex + 1}/{e.ListCount}";
			}
		}
	}
}
