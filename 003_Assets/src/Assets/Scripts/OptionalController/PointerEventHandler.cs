/*
 * Lowers rendering effects while an on-screen controller is held. PointerDown locks ambient
 * occlusion and scene lighting under this component's func key, and PointerUp unlocks them. Both
 * do so only when Defines.EffectOffWhileMoving is set.
 */
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.OptionalController
{
    public class PointerEventHandler : MonoBehaviour
    {
        [SerializeField]
        private FuncKey func;

        /// <summary>
        /// オプションコントローラーが移動中の視界の描画品質を調整するように設定されていたら視界の描画品質を下げます
        /// </summary>
        private void LockEffectsOnMoving()
        {
            // The flag is read on each call, so a press and its release must see the same setting
            // for the lock and unlock to pair up.
            if (Defines.EffectOffWhileMoving)
            {
                EffectManager.LockAmbientOcclusion(func);
                SceneLightManager.Instance.Lock(func);
            }
        }

        /// <summary>
        /// オプションコントローラーが移動中の視界の描画品質を調整するように設定されていたら視界の描画品質をロック解除します
        /// </summary>
        private void UnlockEffectsOnMoving()
        {
            if (Defines.EffectOffWhileMoving)
            {
                EffectManager.UnlockAmbientOcclusion(func);
                SceneLightManager.Instance.Unlock(func, false);
            }
        }

        public void PointerDown()
        {
            DebugWindow.Logging.Debug("Controller is held.");
            LockEffectsOnMoving();
        }

        public void PointerUp()
        {
            DebugWindow.Logging.Debug("Controller is released.");
            UnlockEffectsOnMoving();
        }
    }
}
