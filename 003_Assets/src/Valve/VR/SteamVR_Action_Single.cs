/*
 * Single-value action whose GetAxis always throws NotSupportedException.
 */
namespace Valve.VR
{
	public class SteamVR_Action_Single : SteamVR_Action
	{
		public float GetAxis(SteamVR_Input_Sources inputSource)
		{
			throw new System.NotSupportedException();
		}
	}
}
