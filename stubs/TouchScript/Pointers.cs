// Stands in for TouchScript's pointers, layers, cursors, TouchManager and the Cube example's RedirectInput. No touch device: the pointers are what a caller (a test) makes.
using System;
using System.Collections.Generic;
using TouchScript.Pointers;
using UnityEngine;

namespace TouchScript
{
    public sealed class TouchManager
    {
        public static TouchManager Instance { get; } = new TouchManager();
        public event EventHandler<PointerEventArgs> PointersPressed, PointersReleased;
        public void PressPointers(params Pointer[] pointers) => PointersPressed?.Invoke(this, new PointerEventArgs(pointers));
    }

    public class PointerEventArgs : EventArgs
    {
        public IList<Pointer> Pointers { get; }
        public PointerEventArgs(IList<Pointer> pointers) { Pointers = pointers; }
    }

    public interface IInputSource { }
}

namespace TouchScript.Pointers
{
    public interface IPointer { IInputSource InputSource { get; } }

    public class Pointer : IPointer
    {
        [Flags] public enum PointerButtonState { ThirdButtonPressed = 4 }
        public Vector2 Position { get; set; }
        public Vector2 PreviousPosition { get; set; }
        public PointerButtonState Buttons { get; set; }
        public IInputSource InputSource { get; set; }
    }
}

namespace TouchScript.Layers
{
    public interface ILayerDelegate { bool ShouldReceivePointer(TouchLayer layer, IPointer pointer); }
    public class TouchLayer : MonoBehaviour { public ILayerDelegate Delegate { get; set; } }
}

namespace TouchScript.Behaviors.Cursors
{
    // A pointer's cursor; there is nothing to draw.
    public class PointerCursor : MonoBehaviour
    {
        protected virtual void updateOnce(IPointer pointer) { }
        public void Hide() => gameObject.SetActive(false);
    }
}

namespace TouchScript.Examples.Cube
{
    // The Cube example's input source that redirects pointers from a render texture.
    public class RedirectInput : MonoBehaviour, IInputSource { }
}
