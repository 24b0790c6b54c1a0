/*
 * Config phase: shown on phase start, hidden on phase end. Its start button plays the tap sound
 * and asks TreasureHunt for Search, whose ChangePhase calls OnPhaseEnd here and so hides this
 * screen.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// Config phase: the hunt's title screen; its start button begins the Search phase.
    /// </summary>
    public sealed class TreasureHuntConfig : SingletonMonoBehaviour<TreasureHuntConfig>, ITreasureHuntPhase
    {
        public TreasureHuntPhase Phase => TreasureHuntPhase.Config;
        GameObject ITreasureHuntPhase.gameObject => gameObject;

        public void OnPhaseStart()
        {
            gameObject.SetActive(true);
        }

        public void OnPhaseEnd()
        {
            gameObject.SetActive(false);
        }

        public void OnStartButtonClick()
        {
            TreasureHuntAudio.Instance.Play(TreasureHuntAudio.Se.Tap);

            TreasureHunt.Instance.ChangePhase(TreasureHuntPhase.Search);
        }
    }
}
