/*
 * Changes the object to a new random colour from COLORS on each tap, and listens to its TapGesture
 * only while enabled.
 */
using UnityEngine;
using TouchScript.Gestures;

namespace TouchScript.Examples.Multiuser
{
	public class Logo : MonoBehaviour
	{
		private static Color[] COLORS = new Color[] { Color.yellow, Color.red, Color.magenta, Color.green, Color.cyan, Color.blue };

		private void OnEnable()
		{
			GetComponent<TapGesture>().Tapped += tappedHandler;
		}

		private void OnDisable()
		{
			GetComponent<TapGesture>().Tapped -= tappedHandler;
		}

		private void changeColor()
		{
			var color = COLORS[Random.Range(0, COLORS.Length)];
			// Keeps drawing until the colour differs from the current one, so every tap visibly
			// changes it; this needs at least two distinct colours in COLORS.
			while (color == GetComponent<Renderer>().material.color)
				color = COLORS[Random.Range(0, COLORS.Length)];
			GetComponent<Renderer>().material.color = color;
		}

		#region Event handlers

		private void tappedHandler(object sender, System.EventArgs eventArgs)
		{
			changeColor();
		}

		#endregion
	}
}
