/*
 * Counts down the limit time of a timed game, shows it as mm:ss turning red at 00:00, and ends the
 * search by switching the sub-phase to TimeOver at zero. It stays active only when
 * GetLimitTimeSeconds is non-zero, the mirror case of TreasureHuntElapsedTimeView. CountDown loads
 * the full limit, Search starts a one-second interval, and any other sub-phase stops it. The
 * HurryTime event and IsHurryTime let other components react once the remaining time reaches
 * hurryTimeMinutes.
 */
using Assets.Scripts.Core.Utils;
using System;
using UniRx;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntLimitTimeView : MonoBehaviour
    {
        [SerializeField] private TMP_Text limitTimeText = default;
        [SerializeField] private int hurryTimeMinutes = 1;

        public int HurryTimeMinutes => hurryTimeMinutes;

        /// <summary>
        /// Raised on the tick where the remaining time equals hurryTimeMinutes exactly, which
        /// happens at most once per run because the time only decreases.
        /// </summary>
        public EventHandler HurryTime;

        private System.TimeSpan limitTime = default;
        private IDisposable timerDisposable = null;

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
            bool exists = GetLimitTimeSeconds() != 0;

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
            limitTimeText.text = limitTime.ToString(@"mm\:ss");

            limitTimeText.color =
                limitTime == System.TimeSpan.Zero ?
                Color.red :
                Color.white;
        }

        private void ResetTimer()
        {
            StopTimer();

            limitTime = System.TimeSpan.FromSeconds(GetLimitTimeSeconds());
            UpdateShowTime();
        }
        private void StartTimer()
        {
            StopTimer();

            timerDisposable =
                Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(_ =>
                {
                    limitTime -= System.TimeSpan.FromSeconds(1);
                    UpdateShowTime();

                    // With a limit of 180 s and hurryTimeMinutes 1, the event fires on the 120th
                    // tick at 01:00. A limit already at or below the hurry time never equals it on
                    // a tick, so no event fires, though IsHurryTime still reports true.
                    if (limitTime == TimeSpan.FromMinutes(hurryTimeMinutes))
                    {
                        HurryTime?.Invoke(this, EventArgs.Empty);

                    }
                    else if (limitTime == System.TimeSpan.Zero)
                    {
                        // Switching to TimeOver makes OnSubPhaseChanged stop and dispose this
                        // interval from inside its own tick.
                        TreasureHuntSearch.Instance.ChangeSubPhase(TreasureHuntSearchPhase.TimeOver);
                    }
                })
                .AddTo(this)
                ;
        }

        private void StopTimer()
        {
            timerDisposable?.Dispose();
            timerDisposable = null;
        }

        public bool IsHurryTime()
        {
            // True only while the interval runs and the remaining time is at or under the
            // threshold, so it is false before Search starts and after the timer stops.
            return
                timerDisposable != null &&
                limitTime <= TimeSpan.FromMinutes(hurryTimeMinutes);
        }
    }
}
