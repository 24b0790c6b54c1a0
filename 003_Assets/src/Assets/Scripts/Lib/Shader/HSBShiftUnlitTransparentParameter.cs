/*
 * Holds one set of hue, saturation, brightness and alpha values for a shader that exposes those
 * float properties, plus a flag saying whether the set is in use. CreateFrom reads a set from a
 * material and SetTo writes one back. An inactive set writes nothing, which lets callers treat it
 * as absent.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Lib.Shader
{
    [Serializable]
    public class HSBShiftUnlitTransparentParameter
    {
        /// <summary>
        /// Empty is inactive, so SetTo on it changes nothing. Default is active with zero shifts
        /// and alpha 1.
        /// </summary>
        public static readonly HSBShiftUnlitTransparentParameter Empty = new HSBShiftUnlitTransparentParameter(false, 0, 0, 0, 0);
        public static readonly HSBShiftUnlitTransparentParameter Default = new HSBShiftUnlitTransparentParameter(true, 0, 0, 0, 1);

        [SerializeField]
        private bool _IsActive;
        [SerializeField]
        private float _Hue;
        [SerializeField]
        private float _Saturation;
        [SerializeField]
        private float _Brightness;
        [SerializeField]
        private float _Alpha;

        public bool IsActive
        {
            get { return _IsActive; }
        }

        public float Hue
        {
            get { return _Hue; }
        }

        public float Saturation
        {
            get { return _Saturation; }
        }

        public float Brightness
        {
            get { return _Brightness; }
        }

        public float Alpha
        {
            get { return _Alpha; }
        }

        private HSBShiftUnlitTransparentParameter(bool isActive, float hue, float saturation, float brightness, float alpha)
        {
            this._IsActive = isActive;
            this._Hue = hue;
            this._Saturation = saturation;
            this._Brightness = brightness;
            this._Alpha = alpha;
        }

        /// <summary>
        /// Public construction always yields an active set; only Empty and serialized data can be
        /// inactive.
        /// </summary>
        public HSBShiftUnlitTransparentParameter(float hue, float saturation, float brightness, float alpha) : this(true, hue, saturation, brightness, alpha)
        {
        }

        public static HSBShiftUnlitTransparentParameter CreateFrom(Material target)
        {
            // All four properties must exist. A material missing any one of them yields the shared
            // Empty instance rather than a partial set.
            if (target.HasProperty("_Hue") && target.HasProperty("_Saturation") && target.HasProperty("_Brightness") && target.HasProperty("_Alpha"))
            {
                return new HSBShiftUnlitTransparentParameter(true, target.GetFloat("_Hue"), target.GetFloat("_Saturation"), target.GetFloat("_Brightness"), target.GetFloat("_Alpha"));
            }
            else
            {
                return Empty;
            }
        }

        public void SetTo(Material target)
        {
            if (!IsActive)
            {
                return;
            }

            target.SetFloat("_Hue", _Hue);
            target.SetFloat("_Saturation", _Saturation);
            target.SetFloat("_Brightness", _Brightness);
            target.SetFloat("_Alpha", _Alpha);
        }
    }
}
