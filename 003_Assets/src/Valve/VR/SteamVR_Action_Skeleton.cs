/*
 * Skeleton action type that adds nothing to the SteamVR_Action base.
 */
namespace Valve.VR
{
	public class SteamVR_Action_Skeleton : SteamVR_Action
	{
	}
}
