/*
 * Keeps the toolbar toggle button in step with the toolbar display mode. On each mode change from
 * ToolShowModeManager it shows or hides itself and picks its icon, and a click asks the manager to
 * flip the mode. The handler is subscribed in Awake and removed in OnDestroy rather than tied to
 * enable and disable, so it keeps receiving changes while the button is inactive and can turn
 * itself back on.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.PhotoWall;
using Assets.Scripts.VRMode;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ToolShow
{
	/// <summary>
	/// ツールバーの表示モードを切り替えるためのボタン
	/// </summary>
	public class ToolShowModeButton : SingletonMonoBehaviour<ToolShowModeButton>
	{
		[SerializeField] private Sprite hideBar = null;
		[SerializeField] private Sprite showBar = null;
		[SerializeField] private Sprite stopVR = null;
		[SerializeField] private Sprite stopPhotoWall = null;

		protected override void Awake()
		{
			base.Awake();
			ToolShowModeManager.OnSetToolShowMode += OnSetToolShowMode;
		}
		private void OnDestroy()
		{
			ToolShowModeManager.OnSetToolShowMode -= OnSetToolShowMode;
		}

		/// <summary>
		/// ツールバーの表示モードが変更されたとき
		/// </summary>
		/// <param name="mode_new">新しい表示モード</param>
		/// <param name="mode_old">古い表示モード</param>
		private void OnSetToolShowMode(ToolShowMode mode_new, ToolShowMode mode_old)
		{
			switch (mode_new)
			{
				case ToolShowMode.Show:
					gameObject.SetActive(true);
					GetComponent<Image>().sprite = hideBar;
					break;
				case ToolShowMode.Hide:
					gameObject.SetActive(true);
					var sprite = showBar;
					
					// The stopVR icon takes precedence over stopPhotoWall, and a missing
					// PhotoWallOperation instance counts as off; showBar is used only when neither
					// applies.
					if (XRLib.GetXRRunning())
					{
						sprite = stopVR;
					}
					else if (PhotoWallOperation.Instance?.isOn ?? false)
					{
						sprite = stopPhotoWall;
					}
					
					GetComponent<Image>().sprite = sprite;
					break;
				case ToolShowMode.Invisible:
				case ToolShowMode.InvisibleThumbnailOnly:
					gameObject.SetActive(false);
					break;
			}
		}

		/// <summary>
		/// ボタンを押した時にツールバーの表示モードを反転させる
		/// </summary>
		public void OnClick()
		{
			// Ignores clicks that arrive while the button or one of its parents is inactive, so a
			// toolbar in an invisible mode is never flipped from here.
			if (gameObject.activeInHierarchy)
			{
				ToolShowModeManager.Instance.ReverseToolShowMode();
			}
		}
	}
}
