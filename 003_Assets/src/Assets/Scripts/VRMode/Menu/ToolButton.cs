/*
 * Drives one VR menu button that is focused either by a laser collider or by MenuButtonPanel.
 * Without focusedFrame it is a color button that swaps its Image tint, and it remembers the
 * covered color when keepColor is set. With a frame it lights the frame and toggles a thumbnail
 * label. Trigger enter, stay and exit show the laser focus and register or unregister OnClicked
 * with the laser's handler. OnClicked fires the event, then either clears the look and closes the
 * VR menu or refocuses the button.
 */
using System;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Thumbnail;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.VRMode.Menu
{
    public class ToolButton : MonoBehaviour
    {
        [Serializable]
        public class OnClickEvent : UnityEvent
        {
        }

        [SerializeField] public OnClickEvent onClicked;
        [SerializeField] public bool selectable = true;
        /// <summary>
        /// When set, a click clears the focus look and closes the VR menu; otherwise the button is
        /// refocused.
        /// </summary>
        [SerializeField] private bool menuClose;
        [SerializeField] private bool keepColor;
        /// <summary>
        /// Enables the press effect that moves the button to local z -20 while the laser touches
        /// it.
        /// </summary>
        [SerializeField] private bool buttonEffect;
        [SerializeField] private Color focusedColor;
        [SerializeField] private GameObject focusedFrame;
        [SerializeField] private GameObject text;

        /// <summary>
        /// Black means nothing is kept, so a kept color of exact black is never restored.
        /// </summary>
        private Color keptColor = Color.black;
        /// <summary>
        /// Image tint of released frame buttons; focused ones use originalColor.
        /// </summary>
        private Color filterColor = new Color(0.7f,0.7f,0.7f);
        private Color originalColor = Color.white;
        private Color frameOriginalColor = new Color(0.3f,0.3f,0.3f);
        
        Material focusedMaterial;
        
        void Awake()
        {
            focusedMaterial = Resources.Load("Materials/VRThumbnailFrame") as Material;
            // Overrides the serialized value at load, so code must clear it later for
            // MenuButtonPanel to skip this button.
            selectable = true;
        }

        /// <summary>
        /// コンポーネント反映時
        /// </summary>
        private void OnEnable()
        {
            // 枠表示ボタンなら、枠を初期化して戻す
            if (focusedFrame != null)
            {
                // Puts back the released look, so a button disabled while focused does not return
                // lit or pushed forward.
                ButtonReleased();
            }

            // ボタンエフェクト有効化なら、初期化して戻す
            if (buttonEffect)
            {
                ButtonEffect(false);
            }
        }

        /// <summary>
        /// フォーカスされた時に行う処理
        /// </summary>
        private void OnTriggerEnter(Collider collider)
        {
            // 振動
            collider.gameObject.GetComponent<LaserEventHandler>()?.HapticPulse();
            
            // focusedFrameがない時は従来から利用されているボタンなので、フォーカスした時の処理を記述
            if (focusedFrame == null && keepColor)
            {
                // Captured on entry so that OnTriggerExit restores this tint instead of white.
                originalColor = GetComponent<Image>().color;
            }
        }

        /// <summary>
        /// Runs on each physics step of the overlap, so the focus look and the callback
        /// registration are reapplied while the laser stays.
        /// </summary>
        void OnTriggerStay(Collider collider)
        {
            // 色付きボタンなら色付け指示、枠付きボタンなら枠指示
            if (focusedFrame == null)
            {
                GetComponent<Image>().color = focusedColor;
            }
            else
            {
                this.ButtonFocused();
            }

            // コライダー持ちにイベント登録
            collider.gameObject.GetComponent<LaserEventHandler>()?.RegisterCallback(OnClicked);

            // ボタンエフェクト有効化なら指示
            if (buttonEffect)
            {
                this.ButtonEffect(true);
            }
        }
        
        void OnTriggerExit(Collider collider)
        {
            // 色付きボタンなら色を戻す指揮、枠付きボタンなら枠を戻す指示
            if (focusedFrame == null)
            {
                GetComponent<Image>().color = originalColor;
            }
            else
            {
                ButtonReleased();
            }

            // コライダー持ちのイベント登録解除
            collider.gameObject.GetComponent<LaserEventHandler>()?.UnregisterCallback(OnClicked);

            // ボタンエフェクト有効化なら指示
            if (buttonEffect)
            {
                this.ButtonEffect(false);
            }
        }

        /// <summary>
        /// クリック時の処理
        /// </summary>
        public void OnClicked()
        {
            // The event runs before any reset or menu close below.
            onClicked?.Invoke();

            // メニューを閉じる設定のボタンなら閉じる
            if (menuClose)
            {
                if (focusedFrame == null)
                {
                    if (!keepColor)
                    {
                        // With keepColor the kept color is only dropped, not put back, before the
                        // menu closes.
                        GetComponent<Image>().color = originalColor;
                    }
                    else if (keptColor != Color.black)
                    {
                        keptColor = Color.black;
                    }
                }
                else
                {
                    ButtonReleased();
                }

                // 選択操作後にメニューを閉じる
                SingletonMonoBehaviour<VRMenuController>.Instance.CloseMenu();
            }
            else
            {
                // With keepColor this re-captures whatever color the image has at this moment as
                // keptColor.
                this.OnFocused();
            }
        }

        /// <summary>
        /// 次へボタン
        /// </summary>
        public void ChangeNextThumbnail()
        {
            SingletonMonoBehaviour<Thumbnail.As3DViewerThumbnailComposer>.Instance.ChangeToNextVRThambnail();
        }

        /// <summary>
        /// 前へボタン
        /// </summary>
        public void ChangePrevious()
        {
            SingletonMonoBehaviour<Thumbnail.As3DViewerThumbnailComposer>.Instance.ChangeToPreviousVRThambnail();
        }

        /// <summary>
        /// Later exits, releases and frame focus then use white rather than a tint captured on
        /// entry.
        /// </summary>
        public void ResetOriginalColor()
        {
            this.originalColor = Color.white;
        }

        /// <summary>
        /// 外部から指示により、ボタンが決められた色になる指示
        /// </summary>
        public void OnFocused()
        {
            if ( focusedFrame == null)
            {
                if (!keepColor)
                {
                    GetComponent<Image>().color = focusedColor;
                }
                else
                {
                    // Saves the covered color so OnReleased can put it back.
                    keptColor = GetComponent<Image>().color;

                    GetComponent<Image>().color = focusedColor;
                }
            }
            else
            {
                // 枠付きボタンの処理
                ButtonFocused();
            }
        }
        
        /// <summary>
        /// ボタンが解放された状態にする
        /// </summary>
        public void OnReleased()
        {
            // 色付きボタンなら色を戻す指揮、枠付きボタンなら枠を戻す指揮
            if (focusedFrame == null)
            {
                if (!keepColor)
                {
                    GetComponent<Image>().color = originalColor;
                }
                else
                {
                    // Restores the color and then clears it, so a second release leaves the image
                    // unchanged.
                    if (keptColor != Color.black)
                    {
                        GetComponent<Image>().color = keptColor;

                        keptColor = Color.black;
                    }
                }
            }
            else
            {
                ButtonReleased();
            }
        }

        private void ButtonFocused()
        {
            focusedFrame.gameObject.GetComponent<Image>().color = Color.white;
            focusedFrame.gameObject.GetComponent<Image>().material = focusedMaterial;
            // Thumbnails with a non-default image hide their text label while focused and show it
            // on release; default images leave the label alone.
            VRThumbnailImage vRThumbnailImage = base.gameObject.GetComponent<VRThumbnailImage>();
            if (vRThumbnailImage != null)
            {
                if (!vRThumbnailImage.IsDefaultImage())
                {
                    text.SetActive(false);
                }
            }
            // Focused frame buttons show the image at originalColor, and released ones are dimmed
            // to filterColor.
            GetComponent<Image>().color = originalColor;
        }

        private void ButtonReleased()
        {
            focusedFrame.gameObject.GetComponent<Image>().color = frameOriginalColor;
            focusedFrame.gameObject.GetComponent<Image>().material = null;
            VRThumbnailImage vRThumbnailImage = base.gameObject.GetComponent<VRThumbnailImage>();
            if (vRThumbnailImage != null)
            {
                if(!vRThumbnailImage.IsDefaultImage()){
                    text.SetActive(true);
                }
            }
            GetComponent<Image>().color = filterColor;
        }

        private void ButtonEffect(bool effort)
        {
            if (effort)
            {
                // Only local z changes: -20 while pressed, 0 otherwise.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -20.0f);
            }
            else
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,0);
            }
        }
    }
}
