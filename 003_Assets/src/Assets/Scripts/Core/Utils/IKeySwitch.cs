/*
 * A switch driven by a set of keys; OnSwitch carries the new on/off state.
 */
using System;

namespace Assets.Scripts.Core.Utils
{
    /// <summary>
    /// キーの有無で On/Off が決まるスイッチ（AndSwitch / OrSwitch）
    /// </summary>
    public interface IKeySwitch<T>
    {
        bool IsOn { get; }
        event Action<bool> OnSwitch;
        bool HasKey(T key);
        void AddKey(T key);
        void RemoveKey(T key);
        void Clear();
    }
}
