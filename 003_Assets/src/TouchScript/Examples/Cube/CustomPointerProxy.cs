using UnityEngine;
using TouchScript.Behaviors.Cursors;
using TouchScript.Pointers;

namespace TouchScript.Examples.Cube
{
    /// <summary>
    /// This class customizes appearance and behaviour of PointerCursor and PressReleaseProxyCursor.
    /// </summary>
    public class CustomPointerProxy : PointerCursor
    {
        protected override void updateOnce(IPointer pointer)
        {
            // Redirected pointers are hidden before the base update, so no cursor appears for
            // them.
            if (pointer.InputSource is RedirectInput) Hide();
            base.updateOnce(pointer);
        }
    }
}
