/*
 * Polls the SteamVR color-coordinate actions each frame and steps ColorCoordinate forward or
 * backward in VR. Polling happens only while XR runs, ColorCoordinate is on and SteamVR input is
 * initialized. IsOn and OnActivated hold an on state for listeners such as the menu button, and
 * Update does not read them.
 */
using System;
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
    public class VRColorCoordinate : SingletonMonoBehaviour<VRColorCoordinate>
    {
        [SerializeField]
        private SteamVR_Input_Sources Forward;

        [SerializeField]
        private SteamVR_Input_Sources Back;

        [SerializeField]
        private SteamVR_Input_Sources Gamepad;

        private bool _IsOn;

        public Action<bool> OnActivated;

        public bool IsOn
        {
            get
            {
                return _IsOn;
            }

            set
            {
                // The setter raises OnActivated with the new value on every assignment.
                _IsOn = value;
                OnActivated?.Invoke(value);
            }
        }

        void Update()
        {
            if (!XRLib.GetXRRunning())
                return;

            if (!SingletonMonoBehaviour<ColorCoordinate>.Instance.IsOn)
                return;

            
            if (!SteamVR_Input.initialized)
                return;

            // Forward and backward are read from separate sources, and the gamepad source is read
            // for both. GetStateUp fires on the frame of release.
            var inputState_Forward = SteamVR_Actions.default_Color_Coordinate_Forward.GetStateUp(Forward);
            var inputState_Backward = SteamVR_Actions.default_Color_Coordinate_Backward.GetStateUp(Back);

            var inputState_Gamepad_Forward = SteamVR_Actions.default_Color_Coordinate_Forward.GetStateUp(Gamepad);
            var inputState_Gamepad_Backward = SteamVR_Actions.default_Color_Coordinate_Backward.GetStateUp(Gamepad);

            if (inputState_Forward || inputState_Gamepad_Forward)
            {
                ColorCoordinate.Instance.ChangeCoordinate_VR(true);
            }

            // This is not an else: if both directions are released on one frame, the forward step
            // runs and then the backward one.
            if (inputState_Backward || inputState_Gamepad_Backward)
            {
                ColorCoordinate.Instance.ChangeCoordinate_VR(false);
            }
        }
    }
}
