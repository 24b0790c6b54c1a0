/*
 * Places the world-space treasure-hunt window in front of the UI camera every frame. Its size is
 * set on phase change, and its pose depends on the current phase. Config keeps the window level at
 * a fixed horizontal distance and height. Search follows the camera's full gaze direction and
 * turns the window to face the viewer. Initialize must supply the camera before the first Update.
 */
using UnityEngine;

namespace Assets.Scripts.TreasureHunt.VR
{
	/// <summary>
	/// VR宝探しのUIビュー
	/// </summary>
	public class VRTreasureHuntView : MonoBehaviour
	{
		[SerializeField] private Vector2 configViewSize;
		[SerializeField] private float configViewHeightDelta;
		[SerializeField] private float configViewDistance;
		[SerializeField] private Vector2 searchViewSize;
		[SerializeField] private float searchViewHeightDelta;
		[SerializeField] private float searchViewDistance;

		/// <summary>
		/// UIカメラ
		/// </summary>
		private Camera uiCamera;

		/// <summary>
		/// リスナ登録
		/// </summary>
		private void OnEnable()
		{
			TreasureHunt.PhaseChanged += OnPhaseChanged;
		}
		private void OnDisable()
		{
			TreasureHunt.PhaseChanged -= OnPhaseChanged;
		}
		/// <summary>
		/// Only the Config and Search phases move the window. In any other phase it stays where it
		/// was last placed.
		/// </summary>
		private void Update()
		{
			UpdateWindowPos();
		}
		
		/// <summary>
		/// 宝探しフェーズ変更イベント
		/// </summary>
		private void OnPhaseChanged(TreasureHuntPhase newPhase, TreasureHuntPhase oldPhase)
		{
			switch (newPhase)
			{
				case TreasureHuntPhase.Config:
					SetWindowSize(configViewSize);
					break;
				case TreasureHuntPhase.Search:
					SetWindowSize(searchViewSize);
					break;
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="uiCamera">UIカメラ</param>
		public void Initialize(Camera uiCamera)
		{
			this.uiCamera = uiCamera;
		}
		
		/// <summary>
		/// Viewの大きさを狙った大きさに変更する
		/// </summary>
		private void SetWindowSize(Vector2 size)
		{
			var rectTransform = transform as RectTransform;
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
		}
		/// <summary>
		/// Viewの位置を狙った位置に変更する
		/// </summary>
		private void UpdateWindowPos()
		{
			var cameraTransform = uiCamera.transform;
			var cameraPos = cameraTransform.position;
			// The forward vector is flattened to the ground plane so the Config window ignores
			// head pitch. For example, a camera at (0,1.6,0) facing +z with distance 2 and height
			// delta 0.5 places the window at (0,2.1,2).
			var forward = new Vector3(cameraTransform.forward.x, 0, cameraTransform.forward.z);
			forward.Normalize();
			
			switch (TreasureHunt.Instance.Phase)
			{
				case TreasureHuntPhase.Config:
					transform.position = cameraPos + new Vector3(forward.x * configViewDistance, configViewHeightDelta, forward.z * configViewDistance);
					transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
					break;
				case TreasureHuntPhase.Search:
					transform.position = cameraPos + cameraTransform.forward * searchViewDistance;
					// The height offset is added in the parent's local space, after the world
					// position has been set from the gaze.
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + searchViewHeightDelta, transform.localPosition.z);
					transform.LookAt(cameraTransform);
					// LookAt points the window's +z axis at the camera, and the 180° turn reverses
					// it so the canvas front faces the viewer.
					transform.RotateAround(transform.position, transform.up, 180);
					break;
			}
		}
	}
}
