/*
 * Runs the treasure hunt inside VR. It moves the treasure-hunt canvas into a world-space view
 * attached to the SteamVR rig while the hunt runs, and returns it to a screen overlay when the
 * hunt ends. Run and Exit also set the toolbar to Hide and Show. Any change of VR mode ends the
 * hunt, and entering the Search phase moves the camera to the saved start position. IsRunning here
 * requires both a running hunt and running XR, and VRTreasureHuntInput relies on that.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.VRMode;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Assets.Scripts.TreasureHunt.VR
{
	/// <summary>
	/// VRポケ駅宝探し
	/// </summary>
	public sealed class VRTreasureHunt : SingletonMonoBehaviour<VRTreasureHunt>
	{
		/// <summary>
		/// 宝探しコンポーネント
		/// </summary>
		[SerializeField] private TreasureHunt treasureHunt;
		/// <summary>
		/// 宝物オブジェクト管理
		/// </summary>
		[SerializeField] private TreasureObjectManager treasureObjectManager;
		/// <summary>
		/// VR用View
		/// </summary>
		[SerializeField] private VRTreasureHuntView vrTreasureHuntView;
		/// <summary>
		/// プレイヤー
		/// </summary>
		[SerializeField] private Player player;
		/// <summary>
		/// UI用カメラ
		/// </summary>
		[SerializeField] private Camera uiCamera;

		/// <summary>
		/// SteamVRオブジェクト(Player)
		/// </summary>
		private Transform SteamVRObjects => player.rigSteamVR.transform;

		/// <summary>
		/// Initialize must come before the view's Update positioning, because VRTreasureHuntView
		/// reads uiCamera every frame.
		/// </summary>
		private void Start()
		{
			vrTreasureHuntView.Initialize(uiCamera);
			MoveTreasureObjectManager();
		}
		/// <summary>
		/// リスナ登録
		/// </summary>
		private void OnEnable()
		{
			VRModeController.VRModeChanging += OnVRModeChanging;
			TreasureHunt.PhaseChanged += OnPhaseChanged;
		}
		private void OnDisable()
		{
			VRModeController.VRModeChanging -= OnVRModeChanging;
			TreasureHunt.PhaseChanged -= OnPhaseChanged;
		}

		/// <summary>
		/// VRモード変更イベント
		/// </summary>
		private void OnVRModeChanging(bool vrMode)
		{
			// Exit runs whichever way the mode changes, so switching into VR also ends a hunt and
			// resets the window.
			Exit();
		}
		/// <summary>
		/// 宝探しフェーズ変更イベント
		/// </summary>
		private void OnPhaseChanged(TreasureHuntPhase newPhase, TreasureHuntPhase oldPhase)
		{
			// 探索中はスタート地点へ移動
			if (newPhase == TreasureHuntPhase.Search && IsRunning())
			{
				MoveToStartPos();
			}
		}

		/// <summary>
		/// 宝探し中か？
		/// </summary>
		/// <returns>宝探し中の場合、true が返る</returns>
		public bool IsRunning()
		{
			// The hunt counts as running here only while XR is also running, even if the
			// treasureHunt component itself is running.
			return treasureHunt.IsRunning() && XRLib.GetXRRunning();
		}
		
		/// <summary>
		/// 宝探し開始
		/// </summary>
		public void Run()
		{
			// This guard checks the component's own state, not IsRunning. If the hunt is running
			// without XR, SwitchRunning reaches this point and does nothing.
			if (treasureHunt.IsRunning()) return;
			
			SetWindowForVR();
			// The window is switched to VR before treasureHunt.Run, so the canvas is already
			// world-space when the first phase change arrives.
			treasureHunt.Run();
			ToolShowModeManager.Instance.SetToolShowMode(ToolShowMode.Hide);
		}
		
		/// <summary>
		/// 宝探し終了
		/// </summary>
		public void Exit()
		{
			if (treasureHunt.IsRunning())
			{
				treasureHunt.Exit();
			}
			// The UI layout and the Show toolbar mode are restored even when no hunt was running.
			SetWindowForUI();
			ToolShowModeManager.Instance.SetToolShowMode(ToolShowMode.Show);
		}

		/// <summary>
		/// 宝探しを反転
		/// </summary>
		public void SwitchRunning()
		{
			// The check includes XR, so a hunt running without XR is never stopped through this
			// path.
			if (IsRunning())
			{
				Exit();
			}
			else
			{
				Run();
			}
		}
		
		/// <summary>
		/// TreasureObjectManager を親から外して、このオブジェクトの子にする
		/// </summary>
		private void MoveTreasureObjectManager()
		{
			treasureObjectManager.transform.parent = transform;
		}
		/// <summary>
		/// VR 宝探し用の Window
		/// </summary>
		private void SetWindowForVR()
		{
			vrTreasureHuntView.gameObject.SetActive(true);
			uiCamera.gameObject.SetActive(true);
			// Attaching the view to the SteamVR rig makes it move with the player. The
			// treasure-hunt canvas then becomes a child of the view.
			vrTreasureHuntView.transform.parent = SteamVRObjects;
			treasureHunt.transform.parent = vrTreasureHuntView.transform;
			
			var canvas = treasureHunt.GetComponent<Canvas>();
			canvas.renderMode = RenderMode.WorldSpace;
			
			// The anchors stretch the canvas over the view and the size offsets are zeroed, so the
			// canvas fills the view exactly. Its local pose is reset to identity.
			var rectTransform = treasureHunt.transform as RectTransform;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.anchoredPosition = Vector2.zero;
			rectTransform.sizeDelta = Vector2.zero;
			rectTransform.localPosition = Vector3.zero;
			rectTransform.localRotation = Quaternion.identity;
			rectTransform.localScale = Vector3.one;
		}
		/// <summary>
		/// 通常 用の Window
		/// </summary>
		private void SetWindowForUI()
		{
			uiCamera.gameObject.SetActive(false);
			vrTreasureHuntView.gameObject.SetActive(false);
			treasureHunt.transform.parent = transform;
			vrTreasureHuntView.transform.parent = transform;
			
			var canvas = treasureHunt.GetComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		}
		/// <summary>
		/// PositionViewで保存した位置へ自分を移動する
		/// </summary>
		private void MoveToStartPos()
		{
			var json = TreasureHunt.GetStartPosition();
			// Both vposition and vto must be set, because .Value throws when a nullable is empty.
			// The camera looks along the line from the position to vto.
			var pos = json.vposition.Value;
			var rot = Quaternion.LookRotation(json.vto.Value - pos);
			VRCamera.Instance.MoveMainCameraToThumbnailView(pos, rot);
		}
	}
}
