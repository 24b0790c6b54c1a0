/*
 * Taps a Tategu part in VR: when the TateguSimulation action is released on the configured source,
 * it looks up part data for the collider in the stored RaycastHit and calls OnTapped. Activate and
 * Inactivate toggle it, and VRMenuController does so when the menu opens and closes. The target
 * comes only from UpdateTarget, and the default hit has no collider, so nothing happens until a
 * target is set.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SolarSimulation;
using DebugWindow;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
	public class VRTateguSimulation : SingletonMonoBehaviour<VRTateguSimulation>
	{
		bool IsActivate = false;
		RaycastHit hit;

		[SerializeField] private SteamVR_Input_Sources forward;

		void Update()
		{
			if(isAvailable())
			{
				if(SteamVR_Actions.default_TateguSimulation.GetStateUp(forward))
				{
					DoAction();
				}
			}
		}

		public bool isAvailable()
		{
			// Stays off while colour change, colour coordination or the solar operation is on, so
			// the shared button does not tap parts during those modes.
			return IsActivate &&
				SingletonMonoBehaviour<ColorChange>.Instance.IsOn == false &&
				SingletonMonoBehaviour<ColorCoordinate>.Instance.IsOn == false &&
				SingletonMonoBehaviour<SolarOperation>.Instance.IsOn == false;
		}

		private void DoAction()
		{

			if(hit.collider != null)
			{
				Core.StructData.Part info = new Core.StructData.Part();
				// Parts not found in the scene data are ignored.
				if(Main.Instance.SceneData.GetPartDataFromGameObject(ref info, hit.collider.gameObject))
				{
					info.OnTapped();
				}
			}

		}

		public void UpdateTarget(RaycastHit hit)
		{
			this.hit = hit;
		}

		public void Activate()
		{
			IsActivate = true;
		}

		public void Inactivate()
		{
			IsActivate = false;
		}
	}
}
