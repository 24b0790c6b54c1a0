/*
 * Shows, in a Text, the label of the view button whose mode equals the newly set DanmenMode. It is
 * subscribed from Awake to OnDestroy, so it updates even while inactive.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面表示の位置用テキスト
    /// </summary>
    public class DanmenPosText : MonoBehaviour
    {
        /// <summary>
        /// テキスト
        /// </summary>
        private Text text;

        /// <summary>
        /// インスタンスの生成時
        /// </summary>
        private void Awake()
        {
            text = GetComponent<Text>();
            DanmenModeManager.OnSetMode += OnSetMode;
        }

        /// <summary>
        /// 削除時
        /// </summary>
        public void OnDestroy()
        {
            DanmenModeManager.OnSetMode -= OnSetMode;
        }

        /// <summary>
        /// 表示状態の設定
        /// </summary>
        /// <param name="mode_new">新しい表示状態</param>
        /// <param name="mode_old">古い表示状態</param>
        private void OnSetMode(DanmenMode mode_new, DanmenMode mode_old)
        {
            // GetComponentsInChildren without true skips inactive buttons, so a hidden floor
            // button yields no match; a 小屋裏 relabel shows here too.
            var modeButton = SingletonMonoBehaviour<DanmenModeOperation>.Instance.GetComponentsInChildren<IDanmenToolButton>().FirstOrDefault(i => i.Mode == mode_new);
            // No matching button, or a null name, gives an empty text.
            text.text = modeButton?.ButtonName ?? "";
        }
    }
}
