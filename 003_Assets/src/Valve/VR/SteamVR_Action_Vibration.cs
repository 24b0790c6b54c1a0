/*
 * Vibration action whose Execute throws NotSupportedException for any timing, frequency, amplitude
 * or source.
 */
namespace Valve.VR
{
	public class SteamVR_Action_Vibration : SteamVR_Action
	{
		public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource)
		{
			throw new System.NotSupportedException();
		}
	}
}
