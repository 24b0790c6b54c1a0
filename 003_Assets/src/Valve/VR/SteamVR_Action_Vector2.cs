/*
 * Two-axis action whose GetAxis always throws NotSupportedException.
 */
using UnityEngine;

namespace Valve.VR
{
	public class SteamVR_Action_Vector2 : SteamVR_Action
	{
		public Vector2 GetAxis(SteamVR_Input_Sources inputSource)
		{
			throw new System.NotSupportedException();
		}
	}
}
