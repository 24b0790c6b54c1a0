/*
 * Tags a hand object with the SteamVR input source it stands for.
 */
using UnityEngine;
using UnityEngine.Events;

//-------------------------------------------------------------------------
namespace Valve.VR.InteractionSystem
{
    //-------------------------------------------------------------------------
    public class Hand : MonoBehaviour
    {
		public SteamVR_Input_Sources handType;
	}
}
