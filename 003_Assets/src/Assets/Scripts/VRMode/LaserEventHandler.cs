/*
 * Holds one menu-selection callback for a laser and plays a short haptic pulse on the configured
 * controller.
 */
using DebugWindow;
using UnityEngine;
using Valve.VR;

namespace Assets.Scripts.VRMode
{
  public class LaserEventHandler : MonoBehaviour
  {
    private static readonly float SecondsFromNow = 0f;  // バイブレーションの開始時間
    private static readonly float DurationSeconds = 0.01f;  // バイブレーションの処理秒数
    private static readonly float Frequency = 200f; // バイブレーション処理の周波数
    private static readonly float Amplitude = 0.8f; // バイブレーションの強度

    public delegate void OnMenuSelected();
    OnMenuSelected onMenuSelected;

    [SerializeField]
    SteamVR_Input_Sources Controller;
    [SerializeField]
    SteamVR_Action_Vibration hapticAction;

    public void HandleEvent()
    {
      onMenuSelected?.Invoke();
    }

    public void RegisterCallback(OnMenuSelected callback)
    {
      // Registering replaces any earlier callback, because only one is kept.
      this.onMenuSelected = callback;
    }

    public void UnregisterCallback(OnMenuSelected callback)
    {
      // Clears only when the stored delegate equals the given one, so one handler cannot remove
      // another's registration.
      if (onMenuSelected != null && onMenuSelected == callback)
      { this.onMenuSelected = null; }
    }

    public void HapticPulse()
    {
      hapticAction.Execute(SecondsFromNow, DurationSeconds, Frequency, Amplitude, Controller);
    }

  }
}
