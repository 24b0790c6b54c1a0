/*
 * Moves the inspector-assigned mark object to whatever world position a caller passes in.
 */
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    public class PointMark : MonoBehaviour
    {
        [SerializeField]
        private GameObject mark;

        public void UpdatePosition(Vector3 position)
        {
            this.mark.transform.position = position;
        }
    }
}
