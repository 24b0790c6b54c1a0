/*
 * Keeps the app-wide quality tier as static state and applies it. Each tier locks or unlocks scene
 * lighting and ambient occlusion under FuncKey.LowQuality, then selects Unity's quality level by
 * the tier's numeric value. SetQuality changes the state without raising any event, while
 * QualityDown steps one tier lower and raises OnValueChange so that UI toggles can resync. Texture
 * resolution is handled separately through the global mipmap limit.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;

using System;

using UnityEngine;

namespace Assets.Scripts.Quality
{
    public static class QualityManager
    {
        public enum QualityType
        {
            Low = 0,
            Medium = 1,
            High = 2,
            /// <summary>
            /// Never applied as a level, because SetQuality converts it to Medium, so only 0, 1 and
            /// 2 reach QualitySettings.
            /// </summary>
            None = 1000,
        };

        /// <summary>
        /// Starts as None, so the first SetQuality call with Low, Medium or High always applies its
        /// settings.
        /// </summary>
        public static QualityType currentType = QualityType.None;

        //Value change event
        public static event Action OnValueChange;

        enum TextureQuality
        {
            FullRes = 0,
            HalfRes = 1,
            QuarterRes = 2,
            EighthRes = 3,
        }

        public static void Initialize()
        {
        }

        public static void SetQuality(QualityType type)
        {
            // Value change Detect
            if (currentType != type)
            {
                currentType = type;
            }
            else
            {
                // return when same
                return;
            }

            switch (type)
            {
                case QualityType.High:
                    SceneLightManager.Instance.Unlock(FuncKey.LowQuality, false);
                    EffectManager.UnlockAmbientOcclusion(FuncKey.LowQuality);
                    break;

                case QualityType.Medium:
                    SceneLightManager.Instance.Unlock(FuncKey.LowQuality, false);
                    EffectManager.LockAmbientOcclusion(FuncKey.LowQuality);
                    break;

                case QualityType.Low:
                    SceneLightManager.Instance.Lock(FuncKey.LowQuality);
                    EffectManager.LockAmbientOcclusion(FuncKey.LowQuality);
                    break;

                // Example: SetQuality(None) while on High stores None, applies Medium's lock
                // state, then overwrites currentType with Medium before the level is set to 1.
                default:
                    SceneLightManager.Instance.Unlock(FuncKey.LowQuality, false);
                    EffectManager.LockAmbientOcclusion(FuncKey.LowQuality);

                    // そうでなければなんとなくMediumにしておく
                    currentType = QualityType.Medium;
                    break;
            }

            // Uses the enum value as the index into the project's quality levels, so Low, Medium
            // and High select indices 0, 1 and 2.
            QualitySettings.SetQualityLevel((int)currentType);
        }

        // 品質を一段階下げられたときはtrueを返す
        public static bool QualityDown()
        {
            // Low and None cannot go lower, so they return false without raising the event.
            switch (currentType)
            {
                case QualityType.Medium:
                    SetQuality(QualityType.Low);

                    // invoke value change event
                    OnValueChange?.Invoke();
                    return true;

                case QualityType.High:
                    SetQuality(QualityType.Medium);

                    // invoke value change event
                    OnValueChange?.Invoke();
                    return true;
            }
            return false;
        }

        public static void TextureQualityUp()
        {
            // The limit is the number of top mip levels skipped, so 0 loads full resolution and 1
            // halves each texture dimension.
            QualitySettings.globalTextureMipmapLimit = (int)TextureQuality.FullRes;
        }

        public static void TextureQualityReset()
        {
            // The Low tier loads half-resolution textures, and every other tier, including None,
            // loads full resolution.
            switch (currentType)
            {
                case QualityType.Low:
                    QualitySettings.globalTextureMipmapLimit = (int)TextureQuality.HalfRes;
                    break;

                case QualityType.Medium:
                case QualityType.High:
                    QualitySettings.globalTextureMipmapLimit = (int)TextureQuality.FullRes;
                    break;

                default:
                    QualitySettings.globalTextureMipmapLimit = (int)TextureQuality.FullRes;
                    break;
            }
        }
    }
}
