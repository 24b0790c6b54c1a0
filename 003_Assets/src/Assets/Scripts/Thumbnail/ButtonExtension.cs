/*
 * Extension that sets a Button's color fade duration.
 */
using UnityEngine.UI;

namespace Assets.Scripts.Thumbnail
{
	internal static class ButtonExtension
	{
		public static void SetFadeDuration(this Button button, float val)
		{
			// ColorBlock is a struct, so the edited copy must be assigned back or the button keeps
			// its old fade.
			ColorBlock colors = button.colors;
			colors.fadeDuration = val;
			button.colors = colors;
		}
	}
}
