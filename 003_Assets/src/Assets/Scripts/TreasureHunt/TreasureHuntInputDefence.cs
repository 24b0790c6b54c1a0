/*
 * Blocks or allows input during the search according to the sub-phase. Enabling the serialized
 * Image disallows input and disabling it allows input. CountDown and Result disallow input and
 * pass true to PopupBackground.SetUnset. FoundAll and TimeOver disallow input but pass false.
 * Every other sub-phase, including Search, passes false and allows input again.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntInputDefence : MonoBehaviour
    {
        [SerializeField] private Image image = default;

        private System.IDisposable countDownDisposable = null;

        private void Awake()
        {
            // The static event is joined in Awake and left in OnDestroy, so the handler stays
            // attached through disable and enable cycles.
            TreasureHuntSearch.SubPhaseChanged += OnSubPhaseChanged;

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
                case TreasureHuntSearchPhase.Result:
                    PopupBackground.Instance.SetUnset(this, true);
                    DisallowInput();
                    break;

                case TreasureHuntSearchPhase.FoundAll:
                case TreasureHuntSearchPhase.TimeOver:
                    PopupBackground.Instance.SetUnset(this, false);
                    DisallowInput();
                    break;

                default:
                    PopupBackground.Instance.SetUnset(this, false);
                    AllowInput();
                    break;

            }
        }

        private void AllowInput()
        {
            image.enabled = false;
        }
        private void DisallowInput()
        {
            image.enabled = true;
        }
    }
}
