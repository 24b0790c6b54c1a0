/*
 * Shows the pre-search countdown text. When the search sub-phase becomes CountDown, it ticks once
 * a second and shows 3, 2, 1, then GO. On the GO tick it switches the shared TreasureHuntSearch
 * sub-phase to Search, and one tick later it blanks the text. Any sub-phase other than CountDown
 * or Search, and any treasure-found update, cancels the ticks and blanks the text. The static
 * SubPhaseChanged subscription lasts from Awake to OnDestroy, while the treasure subscription
 * follows the enabled state.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using System;
using UniRx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntCountDown : MonoBehaviour
    {
        [SerializeField] private TMP_Text countText = default;
        [SerializeField] private TreasureObjectManager treasureObjectManager = default;

        /// <summary>
        /// Handle of the running tick sequence. It is null when no countdown is active, so
        /// StopCountDown can be called any number of times.
        /// </summary>
        private IDisposable countDownDisposable = null;

        private void Awake()
        {
            TreasureHuntSearch.SubPhaseChanged += OnSubPhaseChanged;
        }

        private void OnEnable()
        {
            treasureObjectManager.UpdateTreasureFound += OnUpdateTreasureFound;
        }

        private void OnDisable()
        {
            treasureObjectManager.UpdateTreasureFound -= OnUpdateTreasureFound;
        }

        private void OnDestroy()
        {
            TreasureHuntSearch.SubPhaseChanged -= OnSubPhaseChanged;
        }

        private void OnSubPhaseChanged(object sender, TreasureHuntSearchPhase e)
        {
            switch (e)
            {
                case TreasureHuntSearchPhase.CountDown:
                    StartCountDown();
                    break;

                // Search is raised by this countdown's own GO tick. Stopping here would blank GO
                // at once, so the sequence is left to run its last tick.
                case TreasureHuntSearchPhase.Search:
                    break;

                default:
                    StopCountDown();
                    break;

            }
        }

        private void OnUpdateTreasureFound(object sender, TreasureObjectManager.UpdateTreasureFoundEventArgs e)
        {
            StopCountDown();
        }

        private void StartCountDown()
        {
            // Restarting cancels any earlier countdown, so two sequences never write the text
            // together.
            StopCountDown();

            // The count is decremented before each of the five ticks, so the text goes 3, 2, 1, GO
            // (0), then empty (-1). Search is requested on the 0 tick.
            int count = 4;
            const int timerSeconds = 5;

            // Take(5) completes the sequence after the -1 tick, and DoOnCompleted then clears the
            // text and the handle. AddTo(this) disposes the sequence if the component is destroyed
            // first.
            countDownDisposable =
                Observable.Interval(TimeSpan.FromSeconds(1))
                .Take(timerSeconds)
                .Do(_ =>
                {
                    UpdateCountText(--count);

                    if (count == 0)
                    {
                        TreasureHuntSearch.Instance.ChangeSubPhase(TreasureHuntSearchPhase.Search);
                    }
                })
                .DoOnCompleted(new Action(StopCountDown))
                .Subscribe()
                .AddTo(this)
                ;
        }
        private void StopCountDown()
        {
            countText.text = string.Empty;
            countDownDisposable?.Dispose();
            countDownDisposable = null;
        }

        private void UpdateCountText(int remainSeconds)
        {
            const int showGoSeconds = 0;
            const int noneSeconds = -1;

            countText.text =
                remainSeconds switch
                {
                    noneSeconds => string.Empty,
                    showGoSeconds => "GO",
                    _ => remainSeconds.ToString(),
                };
        }
    }
}
