/*
 * Sets its Text once at Start to Application.productName, then " Ver", then Application.version
 * with no space between.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Assets.Scripts.Help
{
    /// <summary>
    /// ヘルプ（使い方）のアプリバージョンテキスト
    /// </summary>
    public class VersionText : MonoBehaviour
    {
        /// <summary>
        /// 開始処理
        /// </summary>
        private void Start()
        {
            GetComponent<Text>().text= Application.productName + " Ver" + Application.version;
        }
    }
}
