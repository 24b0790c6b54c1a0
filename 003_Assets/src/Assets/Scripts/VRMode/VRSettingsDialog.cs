/*
 * A popup for picking the player's eye height in centimetres with plus and minus buttons. Open
 * shows the window over the popup background and stores a callback. OnDecideHeight moves the main
 * camera to the floor level under it plus the chosen height, calls the callback and closes.
 * UpdateViewState keeps the label and button states in step with currentHeight after every change.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using DebugWindow;

namespace Assets.Scripts.VRMode
{
	public class VRSettingsDialog : SingletonMonoBehaviour<VRSettingsDialog>
	{
		public delegate void OnSelected();

		private OnSelected onSelected;

		[SerializeField] private GameObject window = default;
		[SerializeField] private Button plusButton = default;
		[SerializeField] private Button minusButton = default;
		[SerializeField] private Text heightArea = default;

		/// <summary>
		/// Kept in centimetres and changed in steps of ChangeUnit between MinHeight and MaxHeight.
		/// From 155, nine plus steps reach 200 and twenty-five minus steps reach 30.
		/// </summary>
		private int currentHeight = 155;

		private static readonly int ChangeUnit = 5;
		private static readonly int MaxHeight = 200;
		private static readonly int MinHeight = 30;

		private static readonly string UnitString = "cm";

		// Start is called before the first frame update
		void Start()
		{
			currentHeight = 155;
		}

		public void Open(OnSelected callback)
		{
			// Moves the dialog to the sibling slot the popup background holds, so the two sit
			// together in the sibling order.
			int num = PopupBackground.Instance.gameObject.transform.GetSiblingIndex();
			this.gameObject.transform.SetSiblingIndex(num);
			PopupBackground.Instance.Set(this);
			this.window.SetActive(true);
			UpdateViewState();
			onSelected = callback;
		}

		void Close()
		{
			PopupBackground.Instance.Unset(this);
			this.window.SetActive(false);
			onSelected = null;
		}

		public void OnSelectPlus()
		{
			if(currentHeight >= MaxHeight)
			{
				return;
			}
			currentHeight += ChangeUnit;
			UpdateViewState();
		}

		public void OnSelectMinus()
		{
			if(currentHeight <= MinHeight)
			{
				return;
			}

			currentHeight -= ChangeUnit;
			UpdateViewState();
		}

		public void OnDecideHeight()
		{
			// VRPlayer取得
			var vrPlayer = Camera.main;

			// ステージ基準の高さを求める
			float stageFloorHeight = CurrentSelfPosition.CurrentFloorLevel(vrPlayer.transform.position);
			float additionalHeight = GetCurrentHeight();
			vrPlayer.transform.position =
				new Vector3(vrPlayer.transform.position.x, stageFloorHeight + additionalHeight, vrPlayer.transform.position.z);

			// The callback has to run before Close, because Close clears onSelected.
			onSelected?.Invoke();

			Close();
		}

		void UpdateViewState()
		{
			heightArea.text = currentHeight.ToString() + UnitString;
			if(currentHeight >= MaxHeight)
			{
				plusButton.interactable = false;
				minusButton.interactable = true;
			}
			else if(currentHeight <= MinHeight)
			{
				plusButton.interactable = true;
				minusButton.interactable = false;
			}
			else
			{
				plusButton.interactable = true;
				minusButton.interactable = true;
			}
		}

		public float GetCurrentHeight()
		{
			// Converts centimetres to scene units at 100 per unit, so 155 becomes 1.55 above the
			// floor.
			return currentHeight / 100f;
		}
	}
}
