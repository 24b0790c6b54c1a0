/*
 * Decides whether ambient occlusion is on by combining one permission flag with a set of lock
 * keys, and publishes the result through a reactive property. Permission and locks are stored
 * apart, so ambient occlusion comes back on only when permission is true and every key has been
 * unlocked.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.Core {
    public static class EffectManager {
        #region Ambient Occlusion

        public static IReactiveProperty<bool> AmbientOcclusionEnabled {
            get { return _AmbientOcclusionEnabled; }
        }


        public static void UpdateAmbientOcclusion() {
            var newValue = EffectManager.AmbientOcclusionPermission && !EffectManager.lockAmbientOcclusionSet.Any();
            var oldValue = _AmbientOcclusionEnabled.Value;
            if ( newValue != oldValue ) {
                _AmbientOcclusionEnabled.Value = newValue;
            }
        }

        public static void PermitAmbientOcclusion(bool permission) {
            // 適応するかどうかを無視して指示の値を記録
            EffectManager.AmbientOcclusionPermission = permission;
            EffectManager.UpdateAmbientOcclusion();
        }

        /// <summary>
        /// Keys form a set: locking twice with one key needs only one unlock, and unlocking a key
        /// that is not held changes nothing.
        /// </summary>
        public static void LockAmbientOcclusion(FuncKey key) {
            EffectManager.lockAmbientOcclusionSet.Add(key);
            EffectManager.UpdateAmbientOcclusion();
        }

        public static void UnlockAmbientOcclusion(FuncKey key) {
            EffectManager.lockAmbientOcclusionSet.Remove(key);
            EffectManager.UpdateAmbientOcclusion();
        }

        private static HashSet<FuncKey> lockAmbientOcclusionSet = new HashSet<FuncKey>();
        public static bool AmbientOcclusionPermission { get; private set; } = true;
        private static ReactiveProperty<bool> _AmbientOcclusionEnabled = new ReactiveProperty<bool>(true);
        #endregion
    }
}
