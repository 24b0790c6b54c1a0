/*
 * A selection window that reports its choice once through the callback passed to Initialize and
 * then destroys itself. Each button handler maps to one ReturnCode; None is never sent from here.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.VRMode
{
	public class VRModeActivateWindow : MonoBehaviour
	{
		private Action<ReturnCode> onWindowClosed;

		public void Initialize(Action<ReturnCode> onWindowClosed)
		{
			this.onWindowClosed = onWindowClosed;
		}

		private void Close(ReturnCode code)
		{
			// Unity defers destruction to the end of the frame, so the callback below still runs
			// after this call.
			Destroy(this.gameObject);
			onWindowClosed?.Invoke(code);
		}

		public void OnCancelSelected()
		{
			Close(ReturnCode.Cancel);
		}

		public void OnNormalModeSelected()
		{
			Close(ReturnCode.RunNormalMode);
		}

		public void OnTreasureHuntModeSelected()
		{
			Close(ReturnCode.RunTreasureHuntMode);
		}

		public enum ReturnCode
		{
			None,
			Cancel,
			RunNormalMode,
			RunTreasureHuntMode,
		}
	}
}
