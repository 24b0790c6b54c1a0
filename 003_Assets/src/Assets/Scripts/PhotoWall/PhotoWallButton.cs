/*
 * Button that toggles PhotoWallOperation and flips the tool show mode on each click. Its tint is
 * read from the operation's isOn when the button is enabled, and PhotoWallOperation pushes later
 * changes through UpdateButtonColorState.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.PhotoWall
{
    public class PhotoWallButton : MonoBehaviour
    {
        [SerializeField] Color selectedColor = Color.white;
        Image image;
        Color orgColor;

        void Awake()
        {
            image = GetComponent<Image>();
            orgColor = image.color;
        }

        void OnEnable()
        {
            UpdateButtonColorState(SingletonMonoBehaviour<PhotoWallOperation>.Instance.isOn);
        }

        public void OnClick()
        {
            // Only flips the state; PhotoWallOperation updates this button's tint as part of the
            // switch.
            SingletonMonoBehaviour<PhotoWallOperation>.Instance.SwitchOnOff(!SingletonMonoBehaviour<PhotoWallOperation>.Instance.isOn);

            // ツールエリア表示モードを反転
            ToolShowModeManager.Instance.ReverseToolShowMode();
        }

        public void UpdateButtonColorState(bool state)
        {
            image.color = (state) ? selectedColor : orgColor;
        }
    }
}
