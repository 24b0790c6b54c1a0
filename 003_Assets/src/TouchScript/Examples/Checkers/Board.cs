using UnityEngine;
using TouchScript.Gestures.TransformGestures;

namespace TouchScript.Examples.Checkers
{
    /// <summary>
    /// This is a very simple script which makes an object follow a PinnedTransformGesture.
    /// This gesture constrains itself so that it doesn't accept more than 1 touch.
    /// Pinned version of the gesture transforms objects along X and Z axes in full 3D environment.
    /// </summary>
    public class Board : MonoBehaviour
    {
        private PinnedTransformGesture gesture;

        private void OnEnable()
        {
            // The gesture is cached so OnDisable unsubscribes from the same instance.
            gesture = GetComponent<PinnedTransformGesture>();
            gesture.Transformed += transformedHandler;
        }

        private void OnDisable()
        {
            gesture.Transformed -= transformedHandler;
        }

        private void transformedHandler(object sender, System.EventArgs e)
        {
            // AngleAxis takes degrees. Multiplying on the right applies the rotation in the
            // board's local space.
            transform.localRotation *= Quaternion.AngleAxis(gesture.DeltaRotation, gesture.RotationAxis);
        }
    }
}
