/*
 * Switches the VR view between normal play and an in-headset menu. Update reads the Menu action
 * each frame: a release on the controller source clicks the laser pointer if it is active and
 * otherwise opens the menu, while a release on the gamepad source only opens it. OpenMenu and
 * CloseMenu undo each other's steps on the shared objects: camera culling layers, post-process
 * preset, menu screen, sub camera, pointers, the Tategu simulation and the solar menu. The
 * isMenuOpened flag guards both methods, so a repeated open or close does nothing.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.PostProcess;
using Assets.Scripts.VRMode.Menu;
using UnityEngine;

namespace Assets.Scripts.VRMode
{
	public class VRMenuController : SingletonMonoBehaviour<VRMenuController>
	{
		[SerializeField] private GameObject mainCamera = null;
		[SerializeField] private GameObject subCamera = null;
		[SerializeField] private Valve.VR.SteamVR_Behaviour_Pose targetObj = null;
		[SerializeField] private Valve.VR.SteamVR_Input_Sources controller = Valve.VR.SteamVR_Input_Sources.Any;
		[SerializeField] private Valve.VR.SteamVR_Input_Sources gamepad = Valve.VR.SteamVR_Input_Sources.Any;

		[SerializeField] private SharedVRThumbnail menuScreen = default;
		[SerializeField] private GameObject solarSimulationMenu = null;
		[SerializeField] private PostProcessControl postProcessControl = default;

		private bool isMenuOpened = false;
		public bool IsMenuOpened { get { return isMenuOpened; } }

		private bool subCameraActivePrev = false;

		void Start()
		{
			mainCamera.SetActive(true);
			subCamera.SetActive(false);
			isMenuOpened = false;
		}

		void Update()
		{
			if(Valve.VR.SteamVR_Actions.default_Menu.GetStateUp(controller))
			{
				LaserPointer pointer = targetObj.GetComponent<LaserPointer>();

				// While the menu is open the laser pointer is active, so the same button acts as a
				// click on the menu rather than reopening it.
				if(pointer.IsActive) pointer.OnClick();
				else OpenMenu();
			}
			else if(Valve.VR.SteamVR_Actions.default_Menu.GetStateUp(gamepad))
			{
				OpenMenu();
			}
		}
		public void OpenMenu()
		{
			if(!isMenuOpened)
			{
				isMenuOpened = true;
				// Hiding the controller and laser-pointer layers from the main camera keeps them
				// out of the main view while the menu is shown; CloseMenu adds the same two layers
				// back.
				mainCamera.GetComponent<Camera>().cullingMask =
					VRLayerController.RemoveLayer(
						mainCamera.GetComponent<Camera>().cullingMask,
						VRLayerController.LayerController);
				mainCamera.GetComponent<Camera>().cullingMask =
					VRLayerController.RemoveLayer(
						mainCamera.GetComponent<Camera>().cullingMask,
						VRLayerController.LayerLaserPointer);
				postProcessControl.Set_AsVRPlayer_Sub();
				solarSimulationMenu.SetActive(false);
				menuScreen.SetActive(true);
				// This must be read before the next line turns the sub camera on, so CloseMenu can
				// put it back to its earlier state. The isMenuOpened guard keeps a second OpenMenu
				// from overwriting it with true.
				subCameraActivePrev = subCamera.activeSelf;
				subCamera.SetActive(true);
				targetObj.GetComponent<LaserPointer>().Activate();
				// The laser pointer and the action pointer are swapped so only one of them is live
				// at a time; CloseMenu swaps them back.
				targetObj.GetComponent<ActionPointer>().Inactivate();
				VRTateguSimulation.Instance.Inactivate();
			}
		}
		public void CloseMenu()
		{
			if(isMenuOpened)
			{
				isMenuOpened = false;
				mainCamera.GetComponent<Camera>().cullingMask =
					VRLayerController.AddLayer(
						mainCamera.GetComponent<Camera>().cullingMask,
						VRLayerController.LayerController);
				mainCamera.GetComponent<Camera>().cullingMask =
					VRLayerController.AddLayer(
						mainCamera.GetComponent<Camera>().cullingMask,
						VRLayerController.LayerLaserPointer);
				postProcessControl.Set_AsVRPlayer_Main();
				menuScreen.SetActive(false);
				subCamera.SetActive(subCameraActivePrev);
				VRTateguSimulation.Instance.Activate();
				targetObj.GetComponent<LaserPointer>().Inactivate();
				targetObj.GetComponent<ActionPointer>().Activate();
				// OpenMenu always hides the solar menu, so it is shown again here only while the
				// solar simulation is on.
				if(VRSolarSimulation.Instance.IsOn)
				{
					SetActiveSolarMenu(true);
				}
			}
		}

		public bool EnableToolButtons { get => menuScreen.EnableToolButtons; set => menuScreen.EnableToolButtons = value; }

		public void SetActiveSolarMenu(bool flag)
		{
			solarSimulationMenu.SetActive(flag);
		}
	}
}
