using System;
using UniRx;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// 共有で失敗した際にエラーメッセージを表示する
/// </summary>
public sealed class TreasureHuntResultShareErrorMessage : MonoBehaviour
{
    /// <summary>
    /// 共有で失敗した際に表示するエラーメッセージ
    /// </summary>
    [SerializeField] private TMP_Text messageText;

    /// <summary>
    /// 共有で失敗した際に表示する背景
    /// </summary>
    [SerializeField] private Image backImage;

    /// <summary>
    /// メッセージを表示し続ける時間
    /// </summary>
    [SerializeField] private double showSpanSeconds;

    /// <summary>
    /// メッセージの表示時間を計測するオブザーバー
    /// </summary>
    private IDisposable showSpanDisposable;

    /// <summary>
    /// メッセージを非表示にする
    /// </summary>
    private void OnEnable()
    {
        //初期化のため、エラーメッセージを非表示にする
        ClearMessage();
    }

    /// <summary>
    /// 遅延呼び出しなどの残っている処理は終了する
    /// </summary>
    private void OnDisable()
    {
        //このオブジェクトが無効化された際に、遅延呼び出しなどの残っている処理は終了する
        DestroyShowSpanObservable();
    }

    /// <summary>
    /// エラーメッセージの表示継続時間を計測するオブザーバーを生成する
    /// </summary>
    private void CreateShowSpanObservable()
    {
        //もし計測しているオブザーバーがあればそれを実行終了する
        DestroyShowSpanObservable();

        //指定された時間が経過した後でメッセージを消すオブザーバーを作る
        showSpanDisposable =
            //指定された時間が経過したら通知する
            Observable.Timer(TimeSpan.FromSeconds(showSpanSeconds))
                //指定された時間が経過したらメッセージを非表示にする
                .DoOnCompleted(ClearMessage)
                //購読を開始する
                .Subscribe()
                //このオブジェクトが破棄されたら遅延呼び出しはキャンセルされる
                .AddTo(this);
    }

    /// <summary>
    /// エラーメッセージの表示継続時間を計測するオブザーバーを破棄する
    /// </summary>
    private void DestroyShowSpanObservable()
    {
        //計測しているオブザーバーがなければ何もしない
        if (showSpanDisposable == null)
        {
            return;
        }

        //もし計測しているオブザーバーがあればここで終了される
        showSpanDisposable.Dispose();
        // Nulling this marks that no timer is running and lets the null check skip a second
        // Dispose.
        showSpanDisposable = null;
    }

    /// <summary>
    /// 選択したアプリがインストールされていないメッセージを表示する
    /// </summary>
    public void ShowAppNotInstalled()
    {
        //選択したアプリがインストールされていないメッセージを表示する
        messageText.text = "選択したアプリがインストールされていません";
        // Calling this again disposes the running timer first, so the display time restarts from
        // zero.
        messageText.enabled = true;
        backImage.enabled = true;

        //指定された時間が経過した後でメッセージを消すオブザーバーを作る
        CreateShowSpanObservable();
    }

    /// <summary>
    /// メッセージを消す
    /// </summary>
    public void ClearMessage()
    {
        //オブザーバーは不要のため破棄
        DestroyShowSpanObservable();

        //メッセージを非表示にする
        messageText.enabled = false;
        // When called from the timer's completion, the dispose above ends that same subscription.
        // The message is also hidden on every OnEnable.
        backImage.enabled = false;
    }
}
