using UnityEngine;
using Valve.VR;

namespace Valve.VR.InteractionSystem
{
	//-------------------------------------------------------------------------
    public class TeleportArea : MonoBehaviour
    {
		//-------------------------------------------------
		public bool markerActive;

	}
}
