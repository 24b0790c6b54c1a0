/*
 * Boolean action whose GetStateUp and GetState both throw NotSupportedException for every input
 * source.
 */
namespace Valve.VR
{
	public class SteamVR_Action_Boolean : SteamVR_Action
	{
		public bool GetStateUp(SteamVR_Input_Sources inputSource)
		{
			throw new System.NotSupportedException();
		}
		public bool GetState(SteamVR_Input_Sources inputSource)
		{
			throw new System.NotSupportedException();
		}
	}
}
