/*
 * Wires up to three sample-data buttons, one for each non-empty sample URL in the preference asset
 * that GetPreferenceResourcePath names. Each wired button is activated and, when clicked, passes
 * its URL to the QRCodeReader found on this object or one of its parents. A button whose URL is
 * empty is left unwired and keeps its current active state.
 */
using Assets.Scripts.Preference;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    /// サンプルボタン処理
    /// </summary>
    public class SampleDownloadButtons : MonoBehaviour
    {
        [SerializeField] Button Sample1;
        [SerializeField] Button Sample2;
        [SerializeField] Button Sample3;

        // Start is called before the first frame update
        void Start()
        {
            // プリファレンス呼び出し
            ApplicationPreferences preferences = Resources.Load(ApplicationPreferences.GetPreferenceResourcePath()) as ApplicationPreferences;

            // サンプルSDBボタン表示設定
            string sampleUrl1 = preferences.DataSample1;
            string sampleUrl2 = preferences.DataSample2;
            string sampleUrl3 = preferences.DataSample3;

            if (!String.IsNullOrEmpty(sampleUrl1))
            {
                // Listeners are added only in Start, so each button gets its listener once; the
                // lambda captures this button's own URL.
                Sample1?.onClick.AddListener(() => this.OnClick(sampleUrl1));
                Sample1?.gameObject.SetActive(true);
            }
            if (!String.IsNullOrEmpty(sampleUrl2))
            {
                Sample2?.onClick.AddListener(() => this.OnClick(sampleUrl2));
                Sample2?.gameObject.SetActive(true);
            }
            if (!String.IsNullOrEmpty(sampleUrl3))
            {
                Sample3?.onClick.AddListener(() => this.OnClick(sampleUrl3));
                Sample3?.gameObject.SetActive(true);
            }
        }

        void OnClick(string url)
        {
            // Searches this object and then its parents at click time for the QRCodeReader that
            // handles the URL.
            gameObject.GetComponentInParent<QRCode.QRCodeReaderUI.QRCodeReader>().OnSampleButtonClicked(url);
        }

    }
}
