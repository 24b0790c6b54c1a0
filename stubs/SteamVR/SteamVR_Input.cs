// Stands in for the SteamVR Unity plugin's SteamVR_Input_Sources and SteamVR_Input.initialized (no VR runtime: a test may set initialized).
namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

    public static class SteamVR_Input
    {
        public static bool initialized;
    }
}
