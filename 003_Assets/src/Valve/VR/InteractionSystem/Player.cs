/*
 * Holds references to headset transforms, hand components and the SteamVR rig root for other code
 * to read.
 */
using UnityEngine;
using UnityEngine.Events;

//-------------------------------------------------------------------------
namespace Valve.VR.InteractionSystem
{
    //-------------------------------------------------------------------------
    public class Player : MonoBehaviour
    {
		public Transform[] hmdTransforms;

		public Hand[] hands;

		public GameObject rigSteamVR;
	}
}
