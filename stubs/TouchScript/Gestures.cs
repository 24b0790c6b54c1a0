// Stands in for TouchScript's gestures (Gesture, TapGesture, PressGesture, the transform gestures). No touch device: the Tap/Press/Transform/EndTransform methods let a caller (a test) raise the events.
using System;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public enum GestureState { Idle, Began, Changed, Ended, Cancelled }
        public GestureState State { get; private set; }
        public IList<Pointer> ActivePointers { get; private set; } = new Pointer[0];
        public int NumPointers => ActivePointers.Count;
        // The mean position of the active pointers (NaN with none).
        public Vector2 ScreenPosition => NumPointers == 0 ? new Vector2(float.NaN, float.NaN)
            : new Vector2(ActivePointers.Average(p => p.Position.x), ActivePointers.Average(p => p.Position.y));

        public void Cancel(bool cancelPointers, bool returnPointers) { State = GestureState.Cancelled; ActivePointers = new Pointer[0]; }

        protected void Raise(EventHandler<EventArgs> handler, GestureState state, IList<Pointer> pointers)
        {
            State = state; ActivePointers = pointers;
            handler?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TapGesture : Gesture
    {
        public event EventHandler<EventArgs> Tapped;
        public void Tap(params Pointer[] pointers) => Raise(Tapped, GestureState.Ended, pointers);
    }

    public class PressGesture : Gesture
    {
        public event EventHandler<EventArgs> Pressed;
        public void Press(params Pointer[] pointers) => Raise(Pressed, GestureState.Ended, pointers);
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    public class TransformGestureBase : Gesture
    {
        [Flags] public enum TransformType { Translation = 1, Rotation = 2, Scaling = 4 }
        // What the last update did.
        public TransformType TransformMask { get; private set; }
        public Vector3 DeltaPosition { get; private set; }
        public float DeltaRotation { get; private set; }
        public Vector3 RotationAxis { get; set; } = Vector3.forward;
        public event EventHandler<EventArgs> TransformStarted, Transformed, TransformCompleted;

        // One update of a drag/pinch: the first of a gesture raises TransformStarted, every one Transformed.
        public void Transform(IList<Pointer> pointers, TransformType mask, Vector3 deltaPosition, float deltaRotation = 0f)
        {
            var first = State != GestureState.Began && State != GestureState.Changed;
            TransformMask = mask; DeltaPosition = deltaPosition; DeltaRotation = deltaRotation;
            if (first) Raise(TransformStarted, GestureState.Began, pointers);
            Raise(Transformed, GestureState.Changed, pointers);
        }

        public void EndTransform()
        {
            DeltaPosition = Vector3.zero; DeltaRotation = 0f;
            Raise(TransformCompleted, GestureState.Ended, ActivePointers);
        }
    }

    public class TransformGesture : TransformGestureBase { }
    public class ScreenTransformGesture : TransformGestureBase { }
    public class PinnedTransformGesture : TransformGestureBase { }
}
