/*
 * Singleton container that shows or hides its child view-control buttons. It shows them when
 * DanmenModeManager reports a switch to the previous view, or when the tool show mode becomes Show
 * while the section view is on; any other tool show mode, or a section view that is off, hides
 * them.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面表示用の視点操作ボタン群
    /// </summary>
    public class DanmenModeOperation : SingletonMonoBehaviour<DanmenModeOperation>
    {
        /// <summary>
        /// オブジェクト有効時
        /// </summary>
        private void OnEnable()
        {
            DanmenModeManager.OnPreviousSwitch += OnPreviousSwitch;
            ToolShowModeManager.OnSetToolShowMode += OnSetToolShowMode;
        }

        /// <summary>
        /// オブジェクト無効化時
        /// </summary>
        private void OnDisable()
        {
            DanmenModeManager.OnPreviousSwitch -= OnPreviousSwitch;
            ToolShowModeManager.OnSetToolShowMode -= OnSetToolShowMode;
        }

        /// <summary>
        /// 前の視点と切り替えをした時
        /// </summary>
        /// <param name="flag">前の視点と切り替えした状態、前の視点なら真、その他の視点なら偽
        /// </param>
        private void OnPreviousSwitch(bool flag)
        {
            SetView(flag);
        }

        /// <summary>
        /// ツールの表示モードを設定した時
        /// </summary>
        /// <param name="mode_new">表示ボタンの新しい表示モード</param>
        /// <param name="mode_old">表示ボタンの古い表示モード</param>
        private void OnSetToolShowMode(ToolShowMode mode_new, ToolShowMode mode_old)
        {
            if (DanmenModeManager.Instance.IsOn && mode_new == ToolShowMode.Show)
            {
                SetView(true);
            }
            else
            {
                SetView(false);
            }
        }

        /// <summary>
        /// 表示状態の設定
        /// </summary>
        /// <param name="flag">表示されるなら真、されないなら偽</param>
        private void SetView(bool flag)
        {
            // Only direct children are toggled; deeper objects keep their own active flags.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(flag);
            }

            if (flag)
            {
                // Passing true includes inactive buttons, so floor buttons hidden earlier get
                // re-evaluated; their UpdateActive may hide them again right after the loop above
                // activated them.
                foreach (var button in gameObject.GetComponentsInChildren<IDanmenToolButton> (true))
                {
                    button.UpdateActive();
                }
            }
        }
    }
}
