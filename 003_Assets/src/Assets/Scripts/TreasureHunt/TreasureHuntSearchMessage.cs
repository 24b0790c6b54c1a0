/*
 * Shows the guide text during the search and decides which message wins. CountDown shows the game
 * guide. Each found or refound treasure shows the manager's message and, unless all are found,
 * schedules the guide again after showFoundTreasureMessageSeconds. The hurry event replaces the
 * text only when no such timer is pending, and TimeOver shows the time-over text. When the delayed
 * guide fires, it chooses the hurry guide or the game guide from
 * TreasureHuntLimitTimeView.IsHurryTime at that moment.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntSearchMessage : MonoBehaviour
    {
        [SerializeField] private TMP_Text text = default;
        [SerializeField] private TreasureObjectManager treasureObjectManager = default;
        [SerializeField] private TreasureHuntLimitTimeView limitTimeView = default;
        [SerializeField] private int showFoundTreasureMessageSeconds = 5;

        /// <summary>
        /// Built on each read, so it follows the current HurryTimeMinutes, with its digits
        /// converted to full-width form.
        /// </summary>
        private string MsgHurryGuide => "のこり時間" + NumToWide(limitTimeView.HurryTimeMinutes.ToString()) + "分を切ったよ、急ごう！";

        private const string MsgGameGuide = "建物内の宝箱を探してタッチしよう。\nすべて見つけ出せばゲームクリアだ。";
        private const string MsgTimeOver = "残念、時間切れ。\nもう一度挑戦してみよう！";

        private IDisposable showMessageTimerDisposable = null;
        private bool fixedFontSizeMax = false;

        /// <summary>
        /// Maps each ASCII digit to its Unicode full-width form by its offset from '0' added to
        /// U+FF10, so "12" becomes "１２". Other characters pass through unchanged.
        /// </summary>
        public static string NumToWide(string s)
        {
            return Regex.Replace(s, "[0-9]", m =>
            {
                char c = m.Value[0];
                int diff = '0';
                int wideNumber = c - diff + 0xFF10;
                return ((char)wideNumber).ToString();
            });
        }

        private void Awake()
        {
            TreasureHuntSearch.SubPhaseChanged += OnSubPhaseChanged;

            // Starting at 0 defers AdjustFontSize until fontSize has been given a non-zero value
            // elsewhere.
            text.fontSize = 0;
        }

        void OnEnable()
        {
            treasureObjectManager.UpdateTreasureFound += OnUpdateTreasureFound;
            limitTimeView.HurryTime += OnHurryTime;
        }

        void OnDisable()
        {
            // Cancelling here keeps a pending guide from overwriting the text while the object is
            // disabled.
            StopShowMessageTimer();

            treasureObjectManager.UpdateTreasureFound -= OnUpdateTreasureFound;
            limitTimeView.HurryTime -= OnHurryTime;
        }

        void OnDestroy()
        {
            TreasureHuntSearch.SubPhaseChanged -= OnSubPhaseChanged;
        }

        private void OnSubPhaseChanged(object sender, TreasureHuntSearchPhase e)
        {
            switch (e)
            {
                case TreasureHuntSearchPhase.CountDown:
                    ShowMessage(MsgGameGuide);
                    break;

                case TreasureHuntSearchPhase.FoundAll:
                    StopShowMessageTimer();
                    // 発見メッセージのためこのメッセージはクリア
                    // ゲームクリアメッセージはTreasureFoundと同時に発行される
                    break;

                case TreasureHuntSearchPhase.TimeOver:
                    StopShowMessageTimer();
                    ShowMessage(MsgTimeOver);

                    break;

                default:
                    break;
            }
        }

        private void OnUpdateTreasureFound(object sender, TreasureObjectManager.UpdateTreasureFoundEventArgs e)
        {
            switch (e.Type)
            {
                case TreasureObjectManager.UpdateTreasureFoundEventArgs.UpdateType.FoundNew:
                case TreasureObjectManager.UpdateTreasureFoundEventArgs.UpdateType.Refound:
                    // ShowMessage runs before the scheduling because it cancels any pending timer,
                    // which would otherwise remove the new one.
                    ShowMessage(e.Message);

                    // ゲームクリアしてないなら
                    if(e.AllNum != e.FoundNum)
                    {
                        ShowGuideMessageLater(showFoundTreasureMessageSeconds);
                    }
                    break;

                default:
                    break;
            }
        }

        void OnHurryTime(object sender, EventArgs e)
        {
            // showMessageTimerDisposable != nullは発見メッセージ出力中の意
            if (showMessageTimerDisposable == null)
            {
                ShowMessage(MsgHurryGuide);
            }
        }


        private void AdjustFontSize()
        {
            // Takes effect once: the first time fontSize is non-zero it becomes fontSizeMax, and
            // fixedFontSizeMax then keeps that cap.
            if (fixedFontSizeMax || text.fontSize == 0)
            {
                return;
            }

            fixedFontSizeMax = true;
            text.fontSizeMax = text.fontSize;  
        }

        private void ClearMessage()
        {
            StopShowMessageTimer();

            AdjustFontSize();

            text.text = string.Empty;            
        }

        private void ShowMessage(string msg)
        {
            // Any message cancels the pending guide timer and nulls its handle. This includes the
            // guide shown by that timer itself, which lets OnHurryTime show its message again.
            StopShowMessageTimer();

            AdjustFontSize();

            // TreasureHunt.enに合わせて使われない制御文字を削除
            var separatedMsg = 
                msg.Split('\n', '\r')
                .Where(i => !string.IsNullOrWhiteSpace(i));

            // Blank lines are dropped and \r\n pairs collapse, so "A\r\n\r\nB" becomes "A\nB".
            text.text = string.Join("\n", separatedMsg);
        }

        private void ShowGuideMessageLater(double showSeconds)
        {
            StopShowMessageTimer();

            // Only the timer's completion matters here: it shows the guide, whose ShowMessage call
            // then clears this handle.
            showMessageTimerDisposable = 
                Observable.Timer(TimeSpan.FromSeconds(showSeconds))
                .DoOnCompleted(() =>
                {
                    ShowMessage(limitTimeView.IsHurryTime() ? MsgHurryGuide : MsgGameGuide);
                })
                .Subscribe()
                .AddTo(this)
                ;
        }

        private void StopShowMessageTimer()
        {
            showMessageTimerDisposable?.Dispose();
            showMessageTimerDisposable = null;
        }

    }
}
