/*
 * Snapshot sent with ThumbnailListChanged. It holds the current view type, which is nullable, the
 * list position and count, and one flag for each of the three view types telling whether it has an
 * available camera.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using System;

namespace Assets.Scripts.Thumbnail
{
	public class ThumbnailListChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Nullable; listeners compare it with their own type, and null matches none of them.
		/// </summary>
		public JsonCamera.ViewType? ViewType { get; }
		public int ListIndex { get; }
		public int ListCount { get; }
		public bool HasAppearanceView { get; }
		public bool HasInsideView { get; }
		public bool HasUserView { get; }

		/// <summary>
		/// Maps each of the three view types to its flag; any other value throws ArgumentException.
		/// </summary>
		public bool HasView(JsonCamera.ViewType viewType)
		{
			switch (viewType)
			{
				case JsonCamera.ViewType.Appearance:
					return HasAppearanceView;
				case JsonCamera.ViewType.Inside:
					return HasInsideView;
				case JsonCamera.ViewType.UserReg:
					return HasUserView;
				default:
					throw new ArgumentException("HasView");
			}
		}

		public ThumbnailListChangedEventArgs(JsonCamera.ViewType? viewType, int listIndex, int listCount,
			bool hasAppearanceView,
			bool hasInsideView,
			bool hasUserView)
		{
			ViewType = viewType;
			ListIndex = listIndex;
			ListCount = listCount;

			HasAppearanceView = hasAppearanceView;
			HasInsideView = hasInsideView;
			HasUserView = hasUserView;
		}
	}
}
