/*
 * Base action type whose GetCopy always throws NotSupportedException.
 */
namespace Valve.VR
{
	public abstract class SteamVR_Action
	{
		public CreateType GetCopy<CreateType>() where CreateType: SteamVR_Action, new()
		{
			throw new System.NotSupportedException();
		}
	}
}
