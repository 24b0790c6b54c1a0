/*
 * Merges overlapping 2D circles. When a circle being dragged by its TransformGesture touches
 * another Circle, both are destroyed. A copy of the dragged circle is spawned in its place, with
 * the two colours averaged and a scale that keeps the total area.
 */
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;

namespace TouchScript.Examples.Colors
{
    /// <summary>
    /// A very simple script which shows how to make your own 2D gestures using box collider 2Ds.
    /// It is attached to Unity circle prefab. 
    /// </summary>
    public class Circle : MonoBehaviour
    {
        /// <summary>
        /// Set by Kill so that a circle waiting for destruction ignores later trigger events;
        /// Destroy only takes effect at the end of the frame.
        /// </summary>
        private bool isDestroyed;

        public Color Kill()
        {
            isDestroyed = true;
            GetComponent<TransformGesture>().Cancel(true, true);
            GetComponent<TransformGesture>().Cancel(true, true);
            Color color = GetComponent<Renderer>().sharedMaterial.color;
            Destroy(gameObject);
            return color;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (isDestroyed) return;

            TransformGesture g = GetComponent<TransformGesture>();
            // Only a circle whose gesture has begun or is changing starts a merge.
            if (g.State != Gesture.GestureState.Changed && g.State != Gesture.GestureState.Began) return;

            Circle c = other.GetComponent<Circle>();
            if (!c) return;
            Color col = c.Kill();
            // Treats x scale as the radius, so scales 3 and 4 give r = 5 and the new area equals
            // the sum of the two old areas.
            float r = Mathf.Sqrt(c.transform.localScale.x * c.transform.localScale.x + transform.localScale.x * transform.localScale.x);
            Color nc = Color.Lerp(GetComponent<Renderer>().sharedMaterial.color, col, 0.5f);

            GameObject ng = Instantiate(gameObject) as GameObject;
            ng.transform.SetParent(transform.parent);
            ng.transform.localPosition = transform.localPosition;
            ng.transform.localRotation = transform.localRotation;
            ng.transform.localScale = new Vector3(r, r, 1);
            ng.GetComponent<Renderer>().sharedMaterial.color = nc;

            Kill();
        }
    }
}
