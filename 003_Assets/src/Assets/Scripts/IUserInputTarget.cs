/*
 * Receives input forwarded by UserInputController. OnSet and OnUnSet mark being set and unset as
 * the target. The other methods carry taps, the start, update and end of transform gestures, wheel
 * values, and the third mouse button's press and release.
 */
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// UserInputController から入力を受け取る対象
    /// </summary>
    public interface IUserInputTarget
    {
        void OnSet();
        void OnUnSet();
        void OnTapped(GameObject sender, TapGesture info);
        void OnTransformStarted(GameObject sender, ScreenTransformGesture info);
        void OnTransformed(GameObject sender, ScreenTransformGesture info);
        void OnTransformCompleted(GameObject sender, ScreenTransformGesture info);
        void OnMouseWheel(GameObject sender, float val);
        void OnMouseThridButtonPressed();
        void OnMouseThridButtonUp();
    }
}
