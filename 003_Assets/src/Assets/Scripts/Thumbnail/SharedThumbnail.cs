/*
 * Provides the row of sub-thumbnails that the composer fills. Any ThumbnailImage children already
 * in the hierarchy are reused; if there are none, as many prefab copies as fit across the panel
 * width are created and spaced evenly.
 */
using Assets.Scripts.Core.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Thumbnail
{
	public class SharedThumbnail : SingletonMonoBehaviour<SharedThumbnail>
	{
		/// <summary>
		/// Null until Start runs; the composer reads it through its own SubThumbnails property.
		/// </summary>
		public List<ThumbnailImage> SubThumbnails { get; private set; }

		public RectTransform Rt => this.transform as RectTransform;

		[SerializeField]
		private ThumbnailImage _ThumbnailPrefab = null;
		[SerializeField]
		private float _ItemSpace = 0;

		private void Start()
		{
			Instantiate();
		}

		private void Instantiate()
		{
			SubThumbnails = SubThumbnails ?? new List<ThumbnailImage>(GetComponentsInChildren<ThumbnailImage>());
			if (SubThumbnails.Count > 0)
			{
				// Unity Editor で、他のプレハブで実体化するのを回避するために用意しておく。
				return;
			}

			var fieldWidth = Rt.rect.width;
			var thumbSize = _ThumbnailPrefab.Rt.rect.width;
			// Each item takes its width plus one gap, except the last, so one gap is added to the
			// field width. Example: width 500, thumb 100, space 25 gives floor(525/125) = 4 items
			// at x 0, 125, 250 and 375.
			var thumbnailCount = Mathf.Floor((fieldWidth + _ItemSpace) / (thumbSize + _ItemSpace));
			for (int i = 0; i < thumbnailCount; i++)
			{
				var thumbnail = Instantiate<ThumbnailImage>(_ThumbnailPrefab, this.transform, false);
				var y = thumbnail.Rt.anchoredPosition.y;
				// Only x is set, so the prefab's own y is kept.
				thumbnail.Rt.anchoredPosition = new Vector2((thumbSize + _ItemSpace) * i, y);
				SubThumbnails.Add(thumbnail);
			}
		}
	}
}
