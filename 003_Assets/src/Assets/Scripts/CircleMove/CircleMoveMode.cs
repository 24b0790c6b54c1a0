/*
 * Drives one full-turn camera orbit through static state. Start ends any running orbit, resets the
 * timing fields and subscribes Update to every frame through UniRx. End disposes that subscription
 * and raises OnActiveChange(false). Any user input, hooked in the static constructor, also calls
 * End.
 */
using System;
using Assets.Scripts.Core;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.CircleMove
{
    public static class CircleMoveMode
    {
        // Event
        public static Action<bool> OnActiveChange = null;

        private static float _MoveSpan;
        private static float _TimePrev;
        private static float _RotateSum;
        private static IDisposable _UpdateDisposable;

        // 繰り返し動作中に画面を操作した場合は、繰り返し動作を終了する。
        static CircleMoveMode() =>
            UserInputController.OnInput += () => End();
        
        public static void Start(float moveSpan)
        {
            // ステート終了処理
            End();
            // 一周の時間などの変数を初期化して
            _MoveSpan = moveSpan;
            _TimePrev = Time.timeSinceLevelLoad;
            _RotateSum = 0;
            // 以下自動回転処理は Update に任せる
            _UpdateDisposable = Observable.EveryUpdate().Subscribe(_ => Update());
            // UI 更新などを行うため OnActiveChange を発行
            OnActiveChange?.Invoke(true);
        }

        public static void End()
        {
            // 非アクティブ状態(ステートなし)の場合は終了
            if (_UpdateDisposable == null) { return; }
            // 回転終了処理
            _UpdateDisposable.Dispose();
            _UpdateDisposable = null;
            // UI 更新などを行うため OnActiveChange を発行
            OnActiveChange?.Invoke(false);
        }

        private static void Update()
        {
            float timeNow = Time.timeSinceLevelLoad;
            // Share of a -360 degree turn for the elapsed time; with _MoveSpan 10 and a 0.5 s
            // frame, rotate is -360*0.5/10 = -18.
            float rotate = -360 * (timeNow - _TimePrev) / _MoveSpan;

            // このフレームで回転する角度
            _RotateSum += rotate;

            // On the last frame the step is trimmed so the total is exactly -360; a -18 step that
            // takes the sum to -365 becomes -18 - (-5) = -13.
            if (_RotateSum > -360) // 回転が最大角度に達しなかった場合
            {
                // このフレームで回転する
                MainCameraUserInput.OutwardRotate(rotate, 0);
            }
            else // 最大角度を超えた場合
            {
                // 今まで回転しなかったことにして
                MainCameraUserInput.OutwardRotate(rotate - (_RotateSum + 360), 0);
                // 処理を終了する
                End();
            }

            _TimePrev = timeNow;
        }

        /// <summary>
        /// Activity is derived from the subscription alone, the same test End uses to return early.
        /// </summary>
        public static bool IsActive() =>
            _UpdateDisposable != null;
    }
}
