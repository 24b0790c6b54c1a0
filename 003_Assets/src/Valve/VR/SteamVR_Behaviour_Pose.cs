/*
 * Pose behaviour whose get-only isActive is never assigned, so it always reads false.
 */
using UnityEngine;
using Valve.VR;

namespace Valve.VR
{
    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
		// プロパティ
		public bool isActive { get; }
	//-------------------------------------------------
    }
}
