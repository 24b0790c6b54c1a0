// Stands in for TouchScript's gestures (Gesture, TapGesture, PressGesture, the transform gestures). No touch device: the Tap method lets a caller (a test) raise the event.
using System;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript.Gestures
{
    public class Gesture : MonoBehaviour
    {
        public enum GestureState { Began = 1, Changed, Ended, Cancelled }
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
        /// <summary>
        /// Nothing in this stub raises Pressed, unlike TouchScript.
        /// </summary>
        public event EventHandler<EventArgs> Pressed;
    }
}

namespace TouchScript.Gestures.TransformGestures
{
    public class TransformGestureBase : Gesture
    {
        [Flags] public enum TransformType { Translation = 1, Scaling = 4 }
        public TransformType TransformMask { get; }
        public Vector3 DeltaPosition { get; }
        public float DeltaRotation { get; }
        public Vector3 RotationAxis { get; set; } = Vector3.forward;
        /// <summary>
        /// These events are never raised and DeltaPosition and DeltaRotation stay zero in this
        /// stub, unlike TouchScript, where pointer movement drives them.
        /// </summary>
        public event EventHandler<EventArgs> TransformStarted, Transformed, TransformCompleted;
    }

    public class TransformGesture : TransformGestureBase { }
    public class ScreenTransformGesture : TransformGestureBase { }
    public class PinnedTransformGesture : TransformGestureBase { }
}
