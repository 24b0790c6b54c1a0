/*
 * Sends a single short haptic pulse through a SteamVR vibration action to the controller source
 * chosen in the inspector.
 */
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
    public class Vibrator : MonoBehaviour
    {
        private static readonly float SecondsFromNow = 0;
        private static readonly float DurationSeconds = 0.01f;
        private static readonly float Frequency = 200;
        private static readonly float Amplitude = 0.6f;

        [SerializeField]
        private SteamVR_Input_Sources Controller;

        [SerializeField]
        private SteamVR_Action_Vibration hapticAction;

        public void HapticPulse()
        {
            // Starts at once and lasts 0.01 seconds at 200 Hz with amplitude 0.6.
            hapticAction.Execute(
                SecondsFromNow,
                DurationSeconds,
                Frequency,
                Amplitude,
                Controller);
        }
    }
}
