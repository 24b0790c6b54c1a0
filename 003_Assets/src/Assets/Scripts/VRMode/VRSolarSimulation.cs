/*
 * Connects the solar simulation to VR input and VR thumbnails. Awake loads five season sprites
 * from Resources into a read-only dictionary keyed by name. SwitchOnOff sets IsOn, which fires
 * OnActivated. Turning it on shows the solar thumbnail, and turning it off while that thumbnail is
 * current falls back to another VR thumbnail. Update turns the forward and backward axis actions
 * from the controller and gamepad sources into start and stop calls on SolarOperation, only while
 * XR is running and SolarOperation is on.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.SolarSimulation;
using Assets.Scripts.Thumbnail;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
	public class VRSolarSimulation : SingletonMonoBehaviour<VRSolarSimulation>
	{
		[SerializeField]
		private SteamVR_Input_Sources controllerForward;
		[SerializeField]
		private SteamVR_Input_Sources controllerBackward;
		[SerializeField]
		private SteamVR_Input_Sources Gamepad;
		private bool _IsOn;

		private const string THUMBNAIL_SPRING = "Thumbnails/VR/SolarSimulation/春分";
		private const string THUMBNAIL_SUMMER = "Thumbnails/VR/SolarSimulation/夏至";
		private const string THUMBNAIL_CURRENT = "Thumbnails/VR/SolarSimulation/現在";
		private const string THUMBNAIL_FALL = "Thumbnails/VR/SolarSimulation/秋分";
		private const string THUMBNAIL_WINTER = "Thumbnails/VR/SolarSimulation/冬至";
		public IReadOnlyDictionary<string, Sprite> ThumbnailData { get; private set; }

		/// <summary>
		/// The setter invokes OnActivated on every assignment, even when the value does not change.
		/// </summary>
		public bool IsOn { get => _IsOn; set { _IsOn = value; OnActivated?.Invoke(value); } }
		public Action<bool> OnActivated;


		protected override void Awake()
		{
			base.Awake();

			var thumbnailDataTemp = new Dictionary<string, Sprite>();
			// Resources.Load returns null for a missing asset, so an entry can hold a null sprite.
			// Add throws on a repeated key, so the five keys must stay distinct.
			thumbnailDataTemp.Add("春分", Resources.Load<Sprite>(THUMBNAIL_SPRING));
			thumbnailDataTemp.Add("夏至", Resources.Load<Sprite>(THUMBNAIL_SUMMER));
			thumbnailDataTemp.Add("現在", Resources.Load<Sprite>(THUMBNAIL_CURRENT));
			thumbnailDataTemp.Add("秋分", Resources.Load<Sprite>(THUMBNAIL_FALL));
			thumbnailDataTemp.Add("冬至", Resources.Load<Sprite>(THUMBNAIL_WINTER));
			ThumbnailData = thumbnailDataTemp;
		}

		public void SwitchOnOff(bool flag)
		{
			IsOn = flag;
			if(flag)
			{
				SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeSolarSimulationVRThumbnail();
			}
			else
			{
				// The fallback only applies when the solar thumbnail is the one showing; otherwise
				// the current thumbnail is left as it is.
				if(SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.currentVRThumbnailMode == IThumbnailComposer.Mode.SolarSimulation)
				{
					// Tries the user, internal and appearance camera sets in that order and
					// switches to the first key that is not null. If all three are null, the solar
					// thumbnail stays.
					string tkey = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.JsonCameraSet.GetTopThumbnailKeyUserVR();
					if(tkey != null)
					{
						SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeToSpecificVRThumbnail(tkey);
						return;
					}

					tkey = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.JsonCameraSet.GetTopThumbnailKeyInternalVR();
					if(tkey != null)
					{
						SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeToSpecificVRThumbnail(tkey);
						return;
					}

					tkey = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.JsonCameraSet.GetTopThumbnailKeyAppearanceVR();
					if(tkey != null)
					{
						SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeToSpecificVRThumbnail(tkey);
						return;
					}
				}
			}
		}


		void Update()
		{
			if(XRLib.GetXRRunning() == false)
			{
				return;
			}

			if(SingletonMonoBehaviour<SolarOperation>.Instance.IsOn == false)
			{
				return;
			}

			var leftAxisValue = SteamVR_Actions.default_Solar_Simulation_Forward.GetAxis(controllerForward);
			var rightAxisValue = SteamVR_Actions.default_Solar_Simulation_Backword.GetAxis(controllerBackward);
			var leftAxis = SteamVR_Actions.default_Solar_Simulation_Forward.GetAxis(Gamepad);
			var rightAxis = SteamVR_Actions.default_Solar_Simulation_Backword.GetAxis(Gamepad);

			// 0.3 is the dead zone on the axis value. Forward is checked first, so if both
			// triggers pass it the simulation runs with 1. Any frame with neither past the
			// threshold calls StopSimulation, so the simulation runs only while a trigger is held.
			if(leftAxisValue > 0.3 || leftAxis > 0.3)
			{
				SingletonMonoBehaviour<SolarOperation>.Instance.StartSimulation(1);
			}
			else if(rightAxisValue > 0.3 || rightAxis > 0.3)
			{
				SingletonMonoBehaviour<SolarOperation>.Instance.StartSimulation(-1);
			}
			else
			{
				SingletonMonoBehaviour<SolarOperation>.Instance.StopSimulation();
			}
		}
	}
}
