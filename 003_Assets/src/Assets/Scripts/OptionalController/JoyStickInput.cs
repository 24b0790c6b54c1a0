/*
 * Moves and turns this object from two on-screen sticks read through the cross-platform input
 * manager. The left stick walks on the ground plane relative to the current yaw, and the right
 * stick pitches and yaws the object.
 */
using UnityEngine;

namespace Assets.Scripts.OptionalController
{
    public class JoyStickInput : MonoBehaviour
    {
        void Update()
        {
            var InputX_L = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("Horizontal L");
            var InputZ_L = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("Vertical L");
            var InputX_R = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("Horizontal R");
            var InputZ_R = UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.GetAxis("Vertical R");

            // When all four axes read exactly zero, the transform is left untouched for that
            // frame.
            if (InputX_L != 0 || InputZ_L != 0 || InputX_R != 0 || InputZ_R != 0)
            {
                var finalRotation = transform.rotation.eulerAngles;
                // The forward vector is built from yaw alone, so pitching the view never makes
                // walking climb or dive; at yaw 90 it is (1,0,0), and full deflection moves 2
                // units per second.
                var ForwardVector = new Vector3(Mathf.Sin(transform.eulerAngles.y * Mathf.Deg2Rad), 0, Mathf.Cos(transform.eulerAngles.y * Mathf.Deg2Rad));
                transform.position += ForwardVector * InputZ_L * Time.deltaTime * 2.0f;
                var LornalVector = new Vector3(Mathf.Sin((transform.eulerAngles.y + 90) * Mathf.Deg2Rad), 0, Mathf.Cos((transform.eulerAngles.y + 90) * Mathf.Deg2Rad));
                transform.position += LornalVector * InputX_L * Time.deltaTime * 2.0f;

                // Pushing the right stick up lowers the x angle, so the view pitches up; full
                // deflection turns 50 degrees per second.
                finalRotation.x -= InputZ_R * Time.deltaTime * 50f;
                finalRotation.y += InputX_R * Time.deltaTime * 50f;

                transform.rotation = Quaternion.Euler(finalRotation);
            }
        }
    }
}
