/*
 * Singleton that owns at most one instance of the QR reader prefab, loaded from Resources on
 * demand, and forwards its results to UnityEvents. Launch, LaunchForDemo and
 * StartGetPropertyAndData each call LoadQRCodeReader first. That method instantiates the prefab
 * the first time, or closes the open dialog of the existing one, and registers OnDataReceived and
 * OnCanceled as the reader's callbacks. When the reader reports data or a cancel, the matching
 * event fires and the instance is destroyed, so the next call loads it again.
 */
using System;
using UnityEngine;
using UniRx;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    ///  QRコード読み取りUIのインタフェースシングルトンクラス
    /// </summary>
    public class QRCodeReaderIF : SingletonMonoBehaviour<QRCodeReaderIF>
    {
        // QRコード読み取りUI GameObject
        GameObject reader;

        #region callback

        // callback 読み取った情報
        [Serializable]
        public class DataReceiveEvent : UnityEngine.Events.UnityEvent<string> { }
        /// <summary>
        /// Assigned in the Inspector; OnDataReceived skips invoking it when it is null.
        /// </summary>
        [SerializeField]
        public DataReceiveEvent onDataReceived;

        // callback キャンセルボタン押下時
        [Serializable]
        public class CancelEvent : UnityEngine.Events.UnityEvent { }
        [SerializeField]
        public CancelEvent onCancel;

        #endregion

        /// <summary>
        /// QRコード読み取りUIを起動する
        /// 
        /// 起動イベント登録の解除を行う
        /// 起動イベントにコールバック関数を登録する
        /// </summary>
        /// <param name="cancelable">true: キャンセルボタン表示あり</param>
        public void Launch(bool cancelable)
        {
            // GC実行、GCが回収完了するまで処理がブロック
            // 参考：https://docs.unity3d.com/jp/540/Manual/gc-optimizing.html
            System.GC.Collect();
            // Collect, wait for finalizers, then collect again, so objects freed only after their
            // finalizers ran are reclaimed by the second pass before the reader loads.
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            LoadQRCodeReader();
            reader.GetComponentInChildren<QRCodeReaderUI.QRCodeReader>().Launch(cancelable);
        }

        public void LaunchForDemo(string token)
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();

            LoadQRCodeReader();
            reader.GetComponentInChildren<QRCodeReaderUI.QRCodeReader>().LaunchForDemo(token);
        }

        /// <summary>
        /// QRコードURLからデータ（住宅データ/間取り図データ/物件情報）取得開始
        /// </summary>
        /// <param name="token">QRコードに含まれていた個別情報参照へのトークン</param>
        public void StartGetPropertyAndData(string token)
        {
            LoadQRCodeReader();
            // Clears earlier property and data on the reader before fetching for the new token.
            reader.GetComponentInChildren<QRCodeReaderUI.QRCodeReader>().ClearPropertyAndData();
            reader.GetComponentInChildren<QRCodeReaderUI.QRCodeReader>().StartGetPropertyAndData(token);
        }

        /// <summary>
        /// データ読み込み完了
        /// 
        /// QRコード読み取り完了時にQRコード読み取りUIから呼び出し
        /// </summary>
        /// <param name="data">QRコードから取得したURLなど</param>
        public void OnDataReceived(string data)
        {
            // Invoked before the reader is destroyed, so listeners run while the reader object
            // still exists.
            onDataReceived?.Invoke(data);

            ReleaseQRCodeReader();
        }

        /// <summary>
        /// QRコード読み取りキャンセル
        /// 
        /// QRコード読み取りUIのキャンセルボタン押下時に呼び出し
        /// </summary>
        public void OnCanceled()
        {
            onCancel?.Invoke();

            ReleaseQRCodeReader();
        }

        /// <summary>
        /// QRコード読み取りUI（プレハブ）の読み込み処理
        /// 
        /// 読み込んだオブジェクトに対して、以下を設定する
        ///    コールバック関数
        /// </summary>
        private void LoadQRCodeReader()
        {
            if (reader == null)
            {
                // Path is relative to a Resources folder; if the prefab is missing, Load returns
                // null and Instantiate throws.
                GameObject obj = Resources.Load<GameObject>("Prefabs/QRCodeReader");
                reader = Instantiate(obj);
            }
            else
            {
                // An existing reader is reused: its dialog is closed instead of creating a second
                // instance.
                reader.GetComponentInChildren<QRCodeReaderUI.QRCodeReader>().CloseDialog();
            }

            // Runs on both paths, so the callbacks are registered again every time, whether the
            // reader is new or reused.
            reader.GetComponentInChildren<QRCodeReaderUI.QRCodeReader>().Setup(
                new QRCodeReaderUI.QRCodeReader.OnDataReceived(this.OnDataReceived),
                new QRCodeReaderUI.QRCodeReader.OnCanceled(this.OnCanceled));
        }

        /// <summary>
        /// QRコード読み取りUI（プレハブ）の解放処理
        /// </summary>
        public void ReleaseQRCodeReader()
        {
            // Does nothing when no reader is loaded, so a second release after the first is a
            // no-op.
            if (reader == null) return;

            Destroy(reader);
            // Destroy takes effect at the end of the frame, but the field is cleared now so the
            // next LoadQRCodeReader instantiates a new reader.
            reader = null;
        }

    }
}
