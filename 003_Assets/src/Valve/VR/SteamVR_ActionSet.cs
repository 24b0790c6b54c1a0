/*
 * Empty action set type; it declares no members or behaviour.
 */
namespace Valve.VR
{
	public class SteamVR_ActionSet
	{
	}
}
