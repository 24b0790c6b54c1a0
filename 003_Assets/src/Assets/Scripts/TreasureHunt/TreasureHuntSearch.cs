/*
 * Runs the search phase of the treasure hunt and owns its sub-phase, which the search views hear
 * through the static SubPhaseChanged event. Phase start places the treasures, moves the camera to
 * the start position in the inside view, and enters CountDown. The countdown, the limit timer and
 * the treasure manager then move the sub-phase on to Search, TimeOver or FoundAll. This class
 * reacts to those changes itself, setting the background music and, after a delay, entering the
 * Result sub-phase or returning to the Config phase. Phase end cancels pending delays, removes the
 * treasures and sets the sub-phase to None.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Thumbnail;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntSearch : SingletonMonoBehaviour<TreasureHuntSearch>, ITreasureHuntPhase
    {
        [SerializeField] private TreasureObjectManager treasureObjectManager = default;
        [SerializeField] private TreasureHuntLimitTimeView limitTimeView = default;
        /// <summary>
        /// Delay after FoundAll before the Result sub-phase, and after TimeOver before the Config
        /// phase.
        /// </summary>
        [SerializeField] private double phaseChangeProcTimerSeconds = 3.0;
        /// <summary>
        /// Delay before the result music starts, counted from FoundAll alongside the phase delay.
        /// </summary>
        [SerializeField] private double resultBgmPlayTimerSeconds = 1.5;
        [SerializeField] private GameObject resultUI = default;
        /// <summary>
        /// A non-zero value replaces the configured limit time, in seconds.
        /// </summary>
        [SerializeField] private int dbgLimitTimeSeconds = default;

        /// <summary>
        /// Raises SubPhaseChanged only when the value actually differs, so a repeated request for
        /// the current sub-phase, such as a second FoundAll, notifies nobody.
        /// </summary>
        public TreasureHuntSearchPhase SubPhase 
        { 
            get => _SubPhase; 
            private set
            {
                if(_SubPhase != value)
                {
                    _SubPhase = value;

                    SubPhaseChanged?.Invoke(this, value);
                }
            }
        }
        public TreasureHuntPhase Phase => TreasureHuntPhase.Search;
        
        GameObject ITreasureHuntPhase.gameObject => gameObject;
        /// <summary>
        /// Static so views can listen without a reference to this instance. Listeners subscribe in
        /// Awake and remove themselves in OnDestroy, since otherwise the delegate would keep
        /// handlers of destroyed objects.
        /// </summary>
        public static EventHandler<TreasureHuntSearchPhase> SubPhaseChanged;

        private TreasureHuntSearchPhase _SubPhase = default;
        private System.IDisposable phaseChangeProcDisposable = null;

        public void OnPhaseStart()
        {
            gameObject.SetActive(true);

            treasureObjectManager.DeployTreasureObjects();

            As3DViewerThumbnailComposer.Instance.ChangeToThumbnail(JsonCamera.ViewType.Inside);
            As3DViewerThumbnailComposer.Instance.MoveMainCamera(TreasureHunt.GetStartPosition(), true);

            // CountDown is raised last, after the treasures and camera are in place, because
            // listeners start the countdown and timers from it.
            ChangeSubPhase(TreasureHuntSearchPhase.CountDown);
        }

        public void OnPhaseEnd()
        {
            // Cancelling the delayed change first keeps a pending Result or Config switch from
            // firing after the phase has ended.
            StopPhaseChangeProc();

            // Deactivating runs OnDisable, which drops the treasure and hurry subscriptions before
            // the treasures are destroyed.
            gameObject.SetActive(false);
            
            treasureObjectManager.DestroyTreasureObjects();

            // Setting None also makes the next OnPhaseStart's CountDown count as a change, so it
            // is raised again.
            ChangeSubPhase(TreasureHuntSearchPhase.None);
        }

        protected override void Awake()
        {
            base.Awake();

            SubPhaseChanged += OnSubPhaseChanged;

        }

        private void OnDestroy()
        {
            SubPhaseChanged -= OnSubPhaseChanged;
        }

        void OnEnable()
        {
            treasureObjectManager.UpdateTreasureFound += OnUpdateTreasureFound;
            limitTimeView.HurryTime += OnHurryTime;
        }
        void OnDisable()
        {
            treasureObjectManager.UpdateTreasureFound -= OnUpdateTreasureFound;
            limitTimeView.HurryTime -= OnHurryTime;
        }

        private void OnSubPhaseChanged(object sender, TreasureHuntSearchPhase e)
        {
            // The result UI is hidden on every change and shown again only for Result.
            resultUI.SetActive(false);

            switch (e)
            {
                case TreasureHuntSearchPhase.CountDown:
                    TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.None);
                    break;
                
                case TreasureHuntSearchPhase.Search:
                    TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.Searching);
                    break;

                case TreasureHuntSearchPhase.FoundAll:
                    TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.None);
                    StartPhaseChangeProc(TreasureHuntSearchPhase.Result);
                    break;

                // A timeout leaves the search and returns to the Config phase, whereas FoundAll
                // stays in this phase and moves on to the Result sub-phase.
                case TreasureHuntSearchPhase.TimeOver:
                    TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.Timeout);
                    StartPhaseChangeProc(TreasureHuntPhase.Config);
                    break;

                case TreasureHuntSearchPhase.Result:
                    resultUI.SetActive(true);
                    break;

                default:
                    break;
            }
        }

        private void OnUpdateTreasureFound(object sender, TreasureObjectManager.UpdateTreasureFoundEventArgs e)
        {
            // The game is cleared when the found count reaches the total, for example 5 of 5.
            if(e.FoundNum == e.AllNum)
            {
                ChangeSubPhase(TreasureHuntSearchPhase.FoundAll);
            }
        }

        private void OnHurryTime(object sender, EventArgs e)
        {
            TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.SearchHurry);
        }

        public void OnGoTitleButtonClck()
        {
            OnCancelButtonClick();

        }
        public void OnExitButtonClick()
        {
            TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Se.Tap);

            TreasureHunt.Instance.ChangePhase(TreasureHuntPhase.Stop);
        }
        public void OnCancelButtonClick()
        {
            TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Se.Tap);

            TreasureHunt.Instance.ChangePhase(TreasureHuntPhase.Config);
        }

        public int GetLimitTimeSeconds()
        {
            // Example: LimitTimeMinutes 3 gives 180 seconds. A result of 0 means no limit, which
            // selects the elapsed-time view over the limit-time view.
            return 
                dbgLimitTimeSeconds == 0 ? 
                TreasureHuntCommonData.Instance.LimitTimeMinutes * 60 : 
                dbgLimitTimeSeconds;
        }

        public void ChangeSubPhase(TreasureHuntSearchPhase subPhase)
        {
            SubPhase = subPhase;
        }

        /// <summary>
        /// Timer emits once and completes, and DoOnCompleted performs the phase change. For Result,
        /// the merged sequence also starts the result music, so with the defaults the music starts
        /// at 1.5 s and the change comes at 3.0 s. Disposing the handle cancels both.
        /// </summary>
        private void StartPhaseChangeProc(TreasureHuntPhase targetPhase)
        {
            StopPhaseChangeProc();

            var action = Observable.Timer(TimeSpan.FromSeconds(phaseChangeProcTimerSeconds))
                .DoOnCompleted(() =>
                {
                    TreasureHunt.Instance.ChangePhase(targetPhase);
                });

            if (targetPhase == TreasureHuntPhase.Result)
            {
                var bgmPlay = Observable.Timer(TimeSpan.FromSeconds(resultBgmPlayTimerSeconds))
                    .DoOnCompleted(() =>
                    {
                        TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.Result);
                    });

                action = Observable.Merge(action, bgmPlay);
            }

            phaseChangeProcDisposable = action.Subscribe().AddTo(this);
        }
        /// <summary>
        /// Same scheduling as the TreasureHuntPhase overload, but the target is a sub-phase of this
        /// search, applied through ChangeSubPhase.
        /// </summary>
        private void StartPhaseChangeProc(TreasureHuntSearchPhase targetPhase)
        {
            StopPhaseChangeProc();

            var action = Observable.Timer(TimeSpan.FromSeconds(phaseChangeProcTimerSeconds))
                .DoOnCompleted(() =>
                {
                    ChangeSubPhase(targetPhase);
                });

            if (targetPhase == TreasureHuntSearchPhase.Result)
            {
                var bgmPlay = Observable.Timer(TimeSpan.FromSeconds(resultBgmPlayTimerSeconds))
                    .DoOnCompleted(() =>
                    {
                        TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Bgm.Result);
                    });

                action = Observable.Merge(action, bgmPlay);
            }

            phaseChangeProcDisposable = action.Subscribe().AddTo(this);
        }
        private void StopPhaseChangeProc()
        {
            phaseChangeProcDisposable?.Dispose();
        }
    }
}
