/*
 * Maps keys to UnityEvents set up in the inspector, where each Item pairs a KeyCode with a
 * key-down action and a key-up action. Start subscribes one per-frame check that walks every item
 * in list order. Several items on the same key therefore each fire.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.OptionalController
{
    /// <summary>
    /// キーボードの入力受付
    /// </summary>
    public sealed class KeyboardInput : MonoBehaviour
    {
        /// <summary>
        /// キー入力と実行内容を記録
        /// </summary>
        [Serializable]
        public sealed class Item
        {
            /// <summary>
            /// キーコード
            /// </summary>
            [SerializeField]
            private KeyCode _Code;
            /// <summary>
            /// 入力が行われたときの処理
            /// </summary>
            [SerializeField]
            private UnityEvent _OnKeyDown;
            /// <summary>
            /// 入力が解除されたときの処理
            /// </summary>
            [SerializeField]
            private UnityEvent _OnKeyUp;

            /// <summary>
            /// キーコード
            /// </summary>
            public KeyCode Code
            {
                get { return _Code; }
            }

            /// <summary>
            /// 入力が行われたときの処理
            /// </summary>
            public UnityEvent OnKeyDown
            {
                // Null handlers are tolerated, because the loop checks each event before invoking
                // it.
                get { return _OnKeyDown; }
            }

            /// <summary>
            /// 入力が解除されたときの処理
            /// </summary>
            public UnityEvent OnKeyUp
            {
                get { return _OnKeyUp; }
            }
        }

        /// <summary>
        /// キー入力と実行内容のリスト
        /// </summary>
        [SerializeField]
        private List<Item> _Items;
        /// <summary>
        /// 設定したキーとインターフェースを連動します
        /// </summary>
        private void Start()
        {
            // AddTo ties the per-frame subscription to this component, so it ends when the
            // component's GameObject is destroyed. The list is read on every frame, so it must not
            // be null.
            Observable.EveryUpdate()
                .Subscribe(_ =>
                {
                    // 全キーをチェック
                    foreach (var item in _Items)
                    {
                        // 入力が行われたか
                        if (Input.GetKeyDown(item.Code))
                        {
                            // 処理を実行
                            if (item.OnKeyDown != null) item.OnKeyDown.Invoke();
                        }
                        // 入力が解除されたか
                        if (Input.GetKeyUp(item.Code))
                        {
                            // 処理を実行
                            if (item.OnKeyUp != null) item.OnKeyUp.Invoke();
                        }
                    }
                })
                .AddTo(this);
        }
    }
}
