using UnityEngine;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.VRMode.Menu
{
    public class MaterialModeButtonLike : MonoBehaviour
    {
        [SerializeField] private MaterialMode mode;

        public void OnClick()
        {
            // Pressing the button of the mode already active returns to 標準, so each button
            // toggles its own mode.
            MaterialMode nextMode = MaterialModeManager.Instance.Mode == mode ? MaterialMode.標準 : mode;
            MaterialModeManager.Instance.SetMode(nextMode, 0);

            // Shows the enum name of the mode now applied.
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(nextMode.ToString(),1.0f);
        }
    }
}
