/*
 * Drives this object's local rotation from the device gyroscope's attitude every frame while
 * enabled. StatusChange switches the gyro hardware on or off, and switching it off levels the
 * object back to its current yaw.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.OptionalController
{
    public class GyroSencor : SingletonMonoBehaviour<GyroSencor>
    {
        public bool isEnable { get; private set; } = false;

        void Update()
        {
            if (isEnable)
            {
                Quaternion q = Input.gyro.attitude;
                Quaternion qt = new Quaternion(-q.x, -q.z, -q.y, q.w) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
                transform.localRotation = qt;
            }
        }

        public void StatusChange(bool status)
        {
            isEnable = status;
            if (!isEnable)
            {
                // Keeps only the yaw, so the object ends up upright but still facing the same way
                // once gyro control stops.
                transform.rotation = Quaternion.Euler(0.0f, transform.rotation.eulerAngles.y, 0.0f);
                Input.gyro.enabled = false;
            }
            else
            {
                Input.gyro.enabled = true;
            }
        }
    }
}
