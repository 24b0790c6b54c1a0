/*
 * Manages a pile of photo children where pressing one brings it to the front. Start hooks the
 * press handler onto every existing child. Add clones a random child at a random position and
 * angle and hooks the clone as well.
 */
using UnityEngine;
using TouchScript.Gestures;

namespace TouchScript.Examples.Photos
{
	public class Container : MonoBehaviour
	{
		public int Width = 500;
		public int Height = 500;

		public void Add()
		{
			// Requires at least one child; with none, Random.Range(0, 0) returns 0 and GetChild(0)
			// throws.
			var randomChild = transform.GetChild(Random.Range(0, transform.childCount));
			var newChild = Instantiate(randomChild.gameObject);

			newChild.transform.SetParent(transform);
			newChild.transform.localScale = Vector3.one;

			newChild.transform.localRotation = Quaternion.Euler(0, 0, Random.Range(0f, 360f));
			// Uses integer division, so a Width of 500 places x between -250 and 249; z is copied
			// from the source child.
			newChild.transform.localPosition = new Vector3(Random.Range(-Width / 2, Width / 2), Random.Range(-Height / 2, Height / 2), randomChild.localPosition.z);

			initChild(newChild.transform);
		}

		
		private void Start()
		{
			int childCount = transform.childCount;
			for (int i = 0; i < childCount; i++)
			{
				var child = transform.GetChild(i);
				initChild(child);
			}
		}

		private void initChild(Transform child)
		{
			var pressGesture = child.GetComponent<PressGesture>();
			if (pressGesture != null)
			{
				pressGesture.Pressed += pressedHandler;
			}

		}
	
		/// <summary>
		/// Making the pressed child the last sibling draws it on top of the others.
		/// </summary>
		private void pressedHandler(object sender, System.EventArgs e)
		{
			(sender as Gesture).transform.SetAsLastSibling();
		}
	}
}
