/*
 * Keeps the VR camera rig standing on the floor: on any frame where its position has changed,
 * Update resets its height to the current floor level plus an offset measured by a downward ray
 * under offsetSensor. The two move methods put the rig at a point's floor level and keep only the
 * yaw of the rotation.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    public class VRCamera : SingletonMonoBehaviour<VRCamera>
    {
        private static readonly Vector3 laserDirection = new Vector3(0, -1, 0);

        [SerializeField]
        GameObject offsetSensor;

        private int layer;
        private Vector3 currentPosition;


        protected override void Awake()
        {
            base.Awake();
            // The mask starts at zero, so the ray in Offset tests only the "Structure" layer.
            layer = VRLayerController.AddLayer(
                layer,
                VRLayerController.LayerStructure);
        }

        void Update()
        {
            // Skipped while the rig stays still, so no raycast runs on those frames.
            if (currentPosition != this.transform.position)
            {
                currentPosition = this.transform.position;

                var offset = Offset();
                var floorLevel = CurrentSelfPosition.CurrentFloorLevel(
                    this.transform.position);

                // With a hit, floorLevel + offset is just the hit point's y: floor 2.0 and a hit
                // at 2.3 give y 2.3. A miss leaves offset at 0 and the rig at floor level.
                this.transform.position = new Vector3(
                    this.transform.position.x,
                    floorLevel + offset,
                    this.transform.position.z);
            }
        }

        private float Offset()
        {
            // The ray starts 0.06 units below the sensor and reaches at most 10 units down.
            var sensorPosition = new Vector3(
                offsetSensor.transform.position.x,
                offsetSensor.transform.position.y - 0.06f,
                offsetSensor.transform.position.z);


            Physics.Raycast(
                sensorPosition,
                laserDirection,
                out RaycastHit hit,
                10,
                layer);

            float offset = 0.0f;
            if (hit.point.magnitude != 0)
            {
                var floorLevel = CurrentSelfPosition.CurrentFloorLevel(
                    this.transform.position);

                offset = hit.point.y - floorLevel;
            }

            return offset;
        }

        public void MoveMainCameraToThumbnailView(Vector3 position, Quaternion rotation)
        {
            var floorLevel = CurrentSelfPosition.CurrentFloorLevel(position);

            this.transform.position = new Vector3(position.x, floorLevel, position.z);
            // Zeroing the x and z components drops tilt and roll, leaving a turn about the
            // vertical axis.
            this.transform.rotation = new Quaternion(0, rotation.y, 0, rotation.w);
        }

        public void MoveMainCameraToColorChangeView(Vector3 position, Vector3 to)
        {
            Quaternion rotation = Quaternion.LookRotation(to - position);
            var floorLevel = CurrentSelfPosition.CurrentFloorLevel(position);

            this.transform.position = new Vector3(position.x, floorLevel, position.z);
            this.transform.rotation = new Quaternion(0, rotation.y, 0, rotation.w);
        }
    }
}
