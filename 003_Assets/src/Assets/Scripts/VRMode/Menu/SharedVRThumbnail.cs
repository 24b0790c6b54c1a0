/*
 * Places the shared thumbnail panel in front of the VR viewer and shows it. Each enable clears
 * hasUpdated, so the next Update asks the thumbnail composer for the current VR thumbnails,
 * positions the panel and turns its Canvas on. Disabling turns the Canvas off. The public lists,
 * buttons and page label are set up and toggled from outside through fields and thin setters.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.Core.Utils;
using System;

namespace Assets.Scripts.VRMode.Menu
{
    /// <summary>
    /// 共有サムネイル一覧UIの表示および制御を行う
    /// </summary>
    public class SharedVRThumbnail : SingletonMonoBehaviour<SharedVRThumbnail>
    {
        /// <summary>
        /// イメージ情報（共有サムネイル1個分）
        /// </summary>
        [Serializable]
        public class ImageSet
        {
            /// <summary>
            /// 共有サムネイルの部品となるUIゲームオブジェクト
            /// </summary>
            public GameObject Image;

            /// <summary>
            /// ゲームオブジェクト名じゃなくて自然文の題名
            /// </summary>
            public GameObject Label;
        }

        /// <summary>
        /// VR向けに利用する、共有サムネイルの部品にあたるUIの一覧。
        /// </summary>
        public List<ImageSet> SubThumbnails;

        /// <summary>
        /// 前ページのページング操作を目的とするボタン
        /// </summary>
        public GameObject PreviousButton;

        /// <summary>
        /// 次ページのページング操作を目的とするボタン
        /// </summary>
        public GameObject NextButton;

        /// <summary>
        /// 何ページ見てるのかを示すフィールド
        /// </summary>
        public GameObject PageInfo;

        /// <summary>
        /// 現在の視線方向の情報を取得する
        /// </summary>
        [SerializeField]
        private GameObject vrEye;
        /// <summary>共有サムネイル右上設置物</summary>
        [SerializeField]
        private GameObject toolButtons;

        /// <summary>
        /// サムネイル更新指示済みか
        /// </summary>
        private bool hasUpdated;

        // 有効化されるたびに、サムネイル更新とメニュー展開をやり直す
        private void OnEnable()
        {
            hasUpdated = false;
        }

        private void OnDisable()
        {
            // The Canvas stays off after the next enable until Update has placed the panel.
            var canvas = GetComponent<Canvas>();
            canvas.enabled = false;
        }

        /// <summary>
        /// メニュー展開
        /// </summary>
        private void EnableMenu()
        {
            // 視線の水平方向に1m先、カメラより0.2m下の位置に配置する
            Vector2 vec2 = new Vector2(this.vrEye.transform.forward.x, this.vrEye.transform.forward.z);
            // Keeping only the horizontal part of forward puts the panel 1 m out whatever the
            // pitch. Looking straight up or down gives a zero vector, which Normalize leaves zero,
            // so the panel then sits right below the camera.
            vec2.Normalize();
            base.transform.position = new Vector3(
                Camera.main.transform.position.x + vec2.x * 1f,
                Camera.main.transform.position.y - 0.2f,
                Camera.main.transform.position.z + vec2.y * 1f
            );
            // 展開した際に表裏が逆になるので反転し、上下の傾きを打ち消す
            base.transform.LookAt(vrEye.transform);
            base.transform.RotateAround(base.transform.position, base.transform.up, 180.0f);
            // Rotating by minus the local pitch about the panel's right axis levels it. A pitch of
            // 350 becomes a -350 turn, the same as +10.
            float x = base.transform.localEulerAngles.x;
            base.transform.RotateAround(base.transform.position, base.transform.right, -x);
            var canvas = GetComponent<Canvas>();
            canvas.enabled = true;
        }

        void Update()
        {
            // Runs once per enable, because OnEnable clears the flag again.
            if (!hasUpdated)
            {
                SingletonMonoBehaviour<Thumbnail.As3DViewerThumbnailComposer>.Instance.CurrentVRThumbnail();
                EnableMenu();
                // サムネイル更新指示をしたフラグを立てる
                hasUpdated = true;
            }
        }

        /// <summary>
        /// ページ番号表示更新
        /// </summary>
        public void UpdatePageInfo(string info)
        {
            PageInfo.GetComponent<Text>().text = info;
        }

        /// <summary>
        /// このコンポーネントを持つ有効状態の設定
        /// </summary>
        public void SetActive(bool value)
        {
            this.gameObject.SetActive(value);
        }

        public bool EnableToolButtons
        {
            set
            {
                this.toolButtons.SetActive(value);
            }
            get
            {
                // Reports the tool buttons' own active flag, not whether they show in the
                // hierarchy.
                return toolButtons.activeSelf;
            }
        }
    }
}
