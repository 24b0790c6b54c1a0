/*
 * Counts up the time spent searching and shows it as mm:ss, but only when the game has no limit
 * time, meaning GetLimitTimeSeconds returns 0. Otherwise it deactivates its own GameObject on each
 * sub-phase change. CountDown zeroes the display, Search starts a one-second interval that adds a
 * second per tick, and every other sub-phase stops the interval while keeping the last value on
 * screen.
 */
using Assets.Scripts.Core.Utils;
using System;
using UniRx;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntElapsedTimeView : MonoBehaviour
    {
        [SerializeField] private TMP_Text elapsedTimeText = default;

        private TimeSpan elapsedTime = default;
        private IDisposable timerDisposable = null;

        /// <summary>
        /// Subscribing in Awake rather than OnEnable keeps the handler attached while the
        /// GameObject is inactive, so a later sub-phase change can reactivate it.
        /// </summary>
        private void Awake()
        {
            TreasureHuntSearch.SubPhaseChanged += OnSubPhaseChanged;
        }

        private void OnDestroy()
        {
            TreasureHuntSearch.SubPhaseChanged -= OnSubPhaseChanged;
        }

        private void OnSubPhaseChanged(object sender, TreasureHuntSearchPhase e)
        {
            bool exists = GetLimitTimeSeconds() == 0;

            gameObject.SetActive(exists);

            if (!exists) return;

            switch (e)
            {
                case TreasureHuntSearchPhase.CountDown:
                    ResetTimer();
                    break;

                case TreasureHuntSearchPhase.Search:
                    StartTimer();
                    break;

                case TreasureHuntSearchPhase.FoundAll:
                    StopTimer();
                    break;

                case TreasureHuntSearchPhase.TimeOver:
                    StopTimer();
                    break;

                default:
                    StopTimer();
                    break;

            }
        }

        private int GetLimitTimeSeconds()
        {
            return TreasureHuntSearch.Instance.GetLimitTimeSeconds();
        }

        private void UpdateShowTime()
        {
            // The mm component only covers 0 to 59 minutes, so 1 hour 5 minutes 30 seconds shows
            // 05:30.
            elapsedTimeText.text = elapsedTime.ToString(@"mm\:ss");
        }

        private void ResetTimer()
        {
            StopTimer();

            elapsedTime = TimeSpan.Zero;
            UpdateShowTime();
        }
        private void StartTimer()
        {
            // Stopping first keeps a second interval from doubling the counting speed.
            StopTimer();

            timerDisposable =
                Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(_ =>
                {
                    elapsedTime += TimeSpan.FromSeconds(1);
                    UpdateShowTime();
                })
                .AddTo(this)
                ;
        }

        private void StopTimer()
        {
            timerDisposable?.Dispose();
            timerDisposable = null;
        }
    }
}
