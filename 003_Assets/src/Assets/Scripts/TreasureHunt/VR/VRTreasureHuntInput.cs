/*
 * Handles controller input for the treasure hunt in VR. Phase and sub-phase events decide which
 * right-hand pointer is active: the action pointer for looking at the world, or the laser pointer
 * for menus. In the Config phase it also starts a per-frame poll that sends a select event to
 * whatever the active pointer hits. Both handlers do nothing unless XR is running, and all hands
 * and pointers are looked up once in Awake.
 */
using System;
using System.Linq;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.VRMode;
using UniRx;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace Assets.Scripts.TreasureHunt.VR
{
	/// <summary>
	/// VRポケ駅宝探し入力
	/// </summary>
	public sealed class VRTreasureHuntInput : SingletonMonoBehaviour<VRTreasureHuntInput>
	{
		/// <summary>
		/// ポインターのモード
		/// </summary>
		private enum PointerMode
		{
			ViewPoint, MenuPoint,
		}
		
		/// <summary>
		/// プレイヤー
		/// </summary>
		[SerializeField] private Player player = null;

		/// <summary>
		/// Viewer専用カメラ
		/// </summary>
		private Camera vrCamera = null;
		/// <summary>
		/// 左コントローラ
		/// </summary>
		private Hand leftHand = null;
		/// <summary>
		/// 右コントローラ
		/// </summary>
		private Hand rightHand = null;
		/// <summary>
		/// 右側コントローラのレーザーポインター
		/// </summary>
		private LaserPointer rightLaserPointer = null;
		/// <summary>
		/// 右側コントローラのアクションポインタ
		/// </summary>
		private ActionPointer rightActionPointer = null;

		/// <summary>
		/// Update系
		/// </summary>
		private IDisposable searchDisposable = null;
		
		protected override void Awake()
		{
			base.Awake();
			
			// First throws if the player has no HMD transform or no hand of the requested type, so
			// the Player rig must provide them before this component wakes.
			vrCamera   = player.hmdTransforms.First().GetComponent<Camera>();
			leftHand   = player.hands.First((i) => i.handType == SteamVR_Input_Sources.LeftHand);
			rightHand  = player.hands.First((i) => i.handType == SteamVR_Input_Sources.RightHand);
			rightLaserPointer  = rightHand.GetComponent<LaserPointer>();
			rightActionPointer = rightHand.GetComponent<ActionPointer>();
		}
		/// <summary>
		/// リスナ登録
		/// </summary>
		private void OnEnable()
		{
			TreasureHunt.PhaseChanged += OnPhaseChanged;
			TreasureHuntSearch.SubPhaseChanged += OnSearchSubPhaseChanged;
		}
		private void OnDisable()
		{
			TreasureHunt.PhaseChanged -= OnPhaseChanged;
			TreasureHuntSearch.SubPhaseChanged -= OnSearchSubPhaseChanged;
		}

		/// <summary>
		/// 宝探しフェーズ変更イベント
		/// </summary>
		private void OnPhaseChanged(TreasureHuntPhase newPhase, TreasureHuntPhase oldPhase)
		{
			if (!XRLib.GetXRRunning()) return;
			
			switch (newPhase)
			{
				// Stop is handled whether or not a hunt is running, so ending a hunt always
				// restores tool buttons, the view pointer and stops input polling.
				case TreasureHuntPhase.Stop:
					// ツール類のボタンは非アクティブ中でも利用できる
					VRMenuController.Instance.EnableToolButtons = true;
					// ポインターは VIEWPOINT
					SetPointerMode(PointerMode.ViewPoint);
					// 入力受付を停止
					StopInputEvents();
					break;
				case TreasureHuntPhase.Config:
					// Input polling starts only here, when entering Config while running. Search
					// does not start it, so polling stays on from Config until the next Stop.
					if (IsRunning())
					{
						// ツール類のボタンはアクティブ中は利用不可
						VRMenuController.Instance.EnableToolButtons = false;
						// ポインターは MENUPOINT
						SetPointerMode(PointerMode.MenuPoint);
						// 操作系の有効化
						StartInputEvents();
					}
					break;
				case TreasureHuntPhase.Search:
					if (IsRunning())
					{
						// ポインターは VIEWPOINT
						SetPointerMode(PointerMode.ViewPoint);
					}
					break;
			}
		}
		/// <summary>
		/// 宝探し(実行中)の更に下位の宝探しフェーズ変更イベント
		/// </summary>
		private void OnSearchSubPhaseChanged(object sender, TreasureHuntSearchPhase phase)
		{
			if (!XRLib.GetXRRunning()) return;
			
			switch (phase)
			{
				case TreasureHuntSearchPhase.FoundAll:
					// 発見したら画面操作
					SetPointerMode(PointerMode.MenuPoint);
					break;
			}
		}
		
		/// <summary>
		/// 宝探し中か？
		/// </summary>
		/// <returns>宝探し中の場合、true が返る</returns>
		public bool IsRunning()
		{
			return VRTreasureHunt.Instance.IsRunning();
		}
		
		/// <summary>
		/// 入力受付開始
		/// </summary>
		private void StartInputEvents()
		{
			// 画面操作
			if (searchDisposable != null) return;
			// The null check keeps one subscription at most. Each frame the hit is taken from the
			// laser pointer when it is shown, otherwise from the action pointer when it is shown,
			// otherwise null. AddTo ties the subscription to this component's lifetime as well.
			searchDisposable = Observable.EveryUpdate().Subscribe((_) =>
			{
				// 画面から探すか、ActionPointerから探す
				var hit = rightLaserPointer?.IsShow ?? false ? rightLaserPointer.HitTransform :
						  rightActionPointer?.IsShow ?? false ? rightActionPointer.HitTransform : null;

				// The select is sent when the right-hand button is released, not pressed. The hit
				// target may be null, and it is still passed to EventSender.
				if (SteamVR_Actions.default_TreasureHunt_Select.GetStateUp(SteamVR_Input_Sources.RightHand))
				{
					DebugWindow.Logging.Info($"hit={hit?.name ?? "(null)"}");
					EventSender.SendEvents(hit, EventSender.EventType.TreasureHuntSelect);
				}
			}).AddTo(this);
		}
		/// <summary>
		/// 入力受付停止
		/// </summary>
		private void StopInputEvents()
		{
			searchDisposable?.Dispose();
			searchDisposable = null;
		}
		
		/// <summary>
		/// ポインターモードを設定する
		/// </summary>
		/// <param name="mode">ポインターモード</param>
		private void SetPointerMode(PointerMode mode)
		{
			switch (mode)
			{
				// View mode adds the controller and laser-pointer layers to the HMD camera's
				// culling mask, closes the VR menu and swaps to the action pointer.
				case PointerMode.ViewPoint:
					var cullingMask1 = vrCamera.cullingMask;
					cullingMask1 = VRLayerController.AddLayer(cullingMask1, VRLayerController.LayerController);
					cullingMask1 = VRLayerController.AddLayer(cullingMask1, VRLayerController.LayerLaserPointer);
					vrCamera.cullingMask = cullingMask1;
					VRMenuController.Instance.CloseMenu();
					
					rightLaserPointer.Inactivate();
					rightActionPointer.Activate();
					break;
				// Menu mode removes those same two layers, closes the menu and swaps to the laser
				// pointer, so exactly one right-hand pointer is active after either mode.
				case PointerMode.MenuPoint:
					var cullingMask2 = vrCamera.cullingMask;
					cullingMask2 = VRLayerController.RemoveLayer(cullingMask2, VRLayerController.LayerController);
					cullingMask2 = VRLayerController.RemoveLayer(cullingMask2, VRLayerController.LayerLaserPointer);
					vrCamera.cullingMask = cullingMask2;
					VRMenuController.Instance.CloseMenu();
					
					rightLaserPointer.Activate();
					rightActionPointer.Inactivate();
					break;
			}
		}
	}
}
