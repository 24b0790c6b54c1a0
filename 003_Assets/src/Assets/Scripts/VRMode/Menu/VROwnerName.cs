/*
 * Copies CurrentSelfPosition.ownerName into this object's Text each time it is enabled.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.VRMode.Menu
{
    public class VROwnerName : MonoBehaviour
    {
        void OnEnable()
        {
            GetComponent<Text>().text = CurrentSelfPosition.ownerName;
        }
    }
}
