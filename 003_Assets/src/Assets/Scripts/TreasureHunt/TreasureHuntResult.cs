/*
 * Drives the result phase of the treasure hunt. As the ITreasureHuntPhase for
 * TreasureHuntPhase.Result, it only shows its GameObject on phase start and hides it on phase end.
 * Its retry and cancel handlers play the tap sound and then ask TreasureHunt to change phase:
 * retry goes back to Search and cancel goes to Config.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntResult : SingletonMonoBehaviour<TreasureHuntResult>, ITreasureHuntPhase
    {
        [SerializeField] private RawImage screenShotImage = default;
        [SerializeField] private TreasureHuntResultShareErrorMessage shareErrorMessage = default;

        public TreasureHuntPhase Phase => TreasureHuntPhase.Result;
        /// <summary>
        /// The explicit implementation exposes the MonoBehaviour's own gameObject through the phase
        /// interface.
        /// </summary>
        GameObject ITreasureHuntPhase.gameObject => gameObject;

        private Lazy<string> screenShotUrl = default;

        public void OnPhaseStart()
        {
            gameObject.SetActive(true);
        }

        public void OnPhaseEnd()
        {
            gameObject.SetActive(false);
        }


        public void OnRetryButtonClick()
        {
            TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Se.Tap);

            TreasureHunt.Instance.ChangePhase(TreasureHuntPhase.Search);
        }

        public void OnCancelButtonClick()
        {
            TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Se.Tap);

            TreasureHunt.Instance.ChangePhase(TreasureHuntPhase.Config);
        }

        public void OnLINEButtonClick()
        {
        }
        public void OnFacebookButtonClick()
        {
        }
        public void OnInstagramButtonClick()
        {
        }
        public void OnXButtonClick()
        {
        }
    }
}
