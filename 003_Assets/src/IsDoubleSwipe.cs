/*
 * Decides whether two touch deltas form a two-finger swipe: both nonzero, lengths close,
 * directions within 30 degrees.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

public class IsDoubleSwipe
{
    public bool IsDoubleSwipeCheck(Vector2 p0delta, Vector2 p1delta)
    {
        // The length tolerance scales with screen density: at 160 dpi it is 32 pixels.
        return
            !p0delta.IsZero() &&
            !p1delta.IsZero() &&
            Mathf.Abs(p0delta.magnitude - p1delta.magnitude) < DoubleSwipeSpeed * Screen.dpi &&
            Vector2.Angle(p0delta, p1delta) < DoubleSwipeAngle;
    }

    private static readonly float DoubleSwipeSpeed = 0.2f;
    private static readonly float DoubleSwipeAngle = 30;
}
