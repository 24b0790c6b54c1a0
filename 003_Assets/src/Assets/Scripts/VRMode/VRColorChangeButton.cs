/*
 * Drives the VR menu button for color change. While enabled, it listens to
 * VRColorChange.OnActivated. Each notification shows or hides the color-change view button and
 * recolors this button. It also switches the thumbnail composer: to color-change thumbnails when
 * color change turns on, or back to the first available VR thumbnail when it turns off. Clicking
 * flips ColorChange on or off and is ignored when color change is unsupported.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Thumbnail;
using Assets.Scripts.VRMode.Menu;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.VRMode
{
    public class VRColorChangeButton : MonoBehaviour
    {
        [SerializeField]
        private Color selectedColor;
        [SerializeField]
        private Color disableColor;

        [Header("Colors")]
        [SerializeField]
        private Color orgColor = Color.white;

        [Header("Thumbnail")]
        [SerializeField]
        private GameObject colorChangeViewButton;

        private Image image;
        private BoxCollider boxCollider;
        private ToolButton toolButton;

        private void Awake()
        {
            this.image = GetComponent<Image>();
            this.boxCollider = GetComponent<BoxCollider>();
            this.toolButton = GetComponent<ToolButton>();
        }

        private void OnEnable()
        {
            // Subscribed here and removed in OnDisable, so a disabled button stops receiving
            // notifications. The current state is then applied once, because changes made while
            // the button was disabled were missed.
            VRColorChange.Instance.OnActivated += OnCollisionFuncPreviousSwitch;
            this.UpdateButtonColorState(VRColorChange.Instance.IsOn);
            this.SetActiveColorChangeButton(ColorChange.Instance.IsSupported);

            colorChangeViewButton.SetActive(VRColorChange.Instance.IsOn);
        }

        private void OnDisable()
        {
            VRColorChange.Instance.OnActivated -= OnCollisionFuncPreviousSwitch;
        }
        
        /// <summary>
        /// While color change is on, the selected color is reapplied every frame. When it is off,
        /// the image keeps whatever color was last set.
        /// </summary>
        void Update()
        {
            if (VRColorChange.Instance.IsOn)
            {
                this.UpdateButtonColorState(true);
            }
        }

        public void OnCollisionFuncPreviousSwitch(bool flag)
        {
            colorChangeViewButton.SetActive(flag);
            this.UpdateButtonColorState(flag);

            if (!flag)
            {
                // Runs after UpdateButtonColorState, so ToolButton's reset is applied last.
                this.gameObject.GetComponent<ToolButton>().ResetOriginalColor();
            }

            if (flag)
            {
                SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeColorChangeVRThumnbail();
                return;
            }
            else
            {
                // Only when the composer is in a VR mode other than the enum's default. User,
                // internal and appearance keys are tried in that order, and the first non-null one
                // is shown; if all are null, the view is left as it is.
                if (SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.currentVRThumbnailMode != default(IThumbnailComposer.Mode))
                {
                    string th = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.JsonCameraSet.GetTopThumbnailKeyUserVR();
                    if (th != null)
                    {
                        SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeToSpecificVRThumbnail(th);
                        return;
                    }

                    th = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.JsonCameraSet.GetTopThumbnailKeyInternalVR();
                    if (th != null)
                    {
                        SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeToSpecificVRThumbnail(th);
                        return;
                    }

                    th = SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.JsonCameraSet.GetTopThumbnailKeyAppearanceVR();
                    if (th != null)
                    {
                        SingletonMonoBehaviour<As3DViewerThumbnailComposer>.Instance.ChangeToSpecificVRThumbnail(th);
                        return;
                    }
                }
            }
        }

        public void OnClick()
        {
            if (!ColorChange.Instance.IsSupported)
                return;

            ColorChange.Instance.SwitchOnOff(!ColorChange.Instance.IsOn);
        }

        /// <summary>
        /// When color change is unsupported, disableColor is shown whatever the state.
        /// </summary>
        private void UpdateButtonColorState(bool state)
        {
            if (ColorChange.Instance.IsSupported)
            {
                image.color = (state) ? selectedColor : orgColor;
            }
            else
            {
                image.color = disableColor;
            }
        }

        /// <summary>
        /// Sets the collider and ToolButton.selectable together, so both always match the flag.
        /// </summary>
        private void SetActiveColorChangeButton(bool flag)
        {
            boxCollider.enabled = flag;
            toolButton.selectable = flag;
        }
    }
}
