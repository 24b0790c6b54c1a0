/*
 * Controls the scene lights at two levels. SceneLightManager, a single instance, combines a user
 * switch with a set of lock keys. Lights are wanted only when the switch is on and no key is held,
 * and that result is pushed to SceneData.LightOnOff whenever it differs from the scene's current
 * light state. SceneLightSwitch is a MonoBehaviour that toggles point and spot light GameObjects,
 * either all at once or one per frame in a coroutine, and a synchronous call cancels that
 * coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Core.StructData;
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// シーンライトの管理処理
    /// </summary>
    public sealed class SceneLightManager : IDisposable
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        public static SceneLightManager Instance
        {
            get; private set;
        }

        /// <summary>
        /// インスタンスの作成
        /// </summary>
        public static void CreateInstance()
        {
            // Only one instance may exist; a second call throws.
            if (Instance != null) { throw new InvalidOperationException(); }
            Instance = new SceneLightManager();
        }

        /// <summary>
        /// 準備完了時のイベント
        /// </summary>
        public static event Action<bool> OnReady;

        /// <summary>
        /// スイッチ切替時のイベント
        /// </summary>
        public static event Action<bool> OnSwitch;

        /// <summary>
        /// 有効化時のイベント
        /// </summary>
        public static event Action<bool> OnActivate;

        /// <summary>
        /// ロック中のキーの集合
        /// </summary>
        private HashSet<FuncKey> lockKeySet = new HashSet<FuncKey>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SceneLightManager()
        {
            // Readiness is only forwarded to OnReady; the light state is not recomputed here.
            Main.OnReadySceneData += OnReadySceneData;
        }

        /// <summary>
        /// インスタンス破棄時の処理
        /// </summary>
        public void Dispose()
        {
            Main.OnReadySceneData -= OnReadySceneData;
        }

        /// <summary>
        /// シーンデータ準備完了時の処理
        /// </summary>
        private void OnReadySceneData(bool flag)
        {
            OnReady?.Invoke(flag);
        }

        /// <summary>
        /// 準備完了
        /// </summary>
        public bool IsReady { get { return Main.Instance.IsReadySceneData; } }

        /// <summary>
        /// スイッチ
        /// </summary>
        public bool IsOn { get; private set; }

        /// <summary>
        /// 有効
        /// </summary>
        public bool IsActive { get { return Main.Instance.SceneData?.IsLightOn == true; } }

        /// <summary>
        /// スイッチ切替
        /// </summary>
        /// <param name="flag"></param>
        public void SwitchOnOff(bool flag)
        {
            // A repeated value does nothing; a real change notifies OnSwitch first and then
            // applies the light state with async true.
            if (IsOn == flag) { return; }
            IsOn = flag;
            OnSwitch?.Invoke(IsOn);
            UpdateActive(true);
        }

        /// <summary>
        /// ロック
        /// </summary>
        /// <param name="key"></param>
        public void Lock(FuncKey key)
        {
            // Keys form a set, so locking twice with one key needs only one Unlock; Lock applies
            // the state synchronously, so lights go off at once.
            lockKeySet.Add(key);
            UpdateActive(false);
        }

        /// <summary>
        /// ロック解除
        /// </summary>
        /// <param name="key"></param>
        /// <param name="async"></param>
        public void Unlock(FuncKey key, bool async = false)
        {
            // Removing an absent key is harmless; lights return only when the set is empty and
            // IsOn is true.
            lockKeySet.Remove(key);
            UpdateActive(async);
        }

        /// <summary>
        /// 有効化状態を更新する
        /// </summary>
        /// <param name="async">コルーチンを使用するか</param>
        private void UpdateActive(bool async)
        {
            // シーンデータの状態と異なる場合に上書きします
            if (IsReady == false) { return; }
            bool cur = Main.Instance.SceneData.IsLightOn;
            // With IsOn true and CameraMove locked this is false, so the lights are switched off;
            // after Unlock(CameraMove) it is true again.
            bool next = IsOn && !lockKeySet.Any();
            if (next != cur)
            {
                Main.Instance.SceneData.LightOnOff(next, async);
                // OnActivate fires only when IsLightOn really differs from its value before
                // LightOnOff.
                if (Main.Instance.SceneData.IsLightOn != cur) { OnActivate?.Invoke(next); }
            }
        }
    }

    /// <summary>
    /// お部屋空間のシーンライトのオンオフ処理
    /// </summary>
    public class SceneLightSwitch : SingletonMonoBehaviour<SceneLightSwitch>
    {
        /// <summary>
        /// キャンセルトークンのソース
        /// </summary>
        System.Threading.CancellationTokenSource tokenSource;

        /// <summary>
        /// 非同期でポイントライト、スポットライトをオンオフ
        /// </summary>
        /// <param name="point_light"></param>
        /// <param name="spot_light"></param>
        public void LightOnAsync(ArraySegment<PointLight> point_light, ArraySegment<SpotLight> spot_light)
        {
            // This entry point only turns lights on; turning them off goes through LightingSwitch.
            StartCoroutine(LightingSwitchAsync(true, point_light, spot_light));
        }

        /// <summary>
        /// ポイントライト、スポットライトをオンオフ
        /// </summary>
        /// <param name="value"></param>
        /// <param name="point_light"></param>
        /// <param name="spot_light"></param>
        public void LightingSwitch(bool value, ArraySegment<PointLight> point_light, ArraySegment<SpotLight> spot_light)
        {
            // A running coroutine stops before its next light but clears tokenSource only on its
            // next step, so a LightOnAsync call before then exits at once.
            Cancel();

            // Each segment is walked from Offset to Offset + Count in its backing array, so only
            // that slice changes.
            for (int ii = point_light.Offset; ii < (point_light.Offset + point_light.Count); ++ii) { point_light.Array[ii].gameObject.SetActive(value); }
            for (int ii = spot_light.Offset; ii < (spot_light.Offset + spot_light.Count); ++ii) { spot_light.Array[ii].gameObject.SetActive(value); }
        }

        /// <summary>
        /// 処理のキャンセル
        /// </summary>
        void Cancel()
        {
            tokenSource?.Cancel();
        }

        /// <summary>
        /// ポイントライト・スポットライトの非同期オンオフ
        /// </summary>
        /// <param name="value"></param>
        /// <param name="point_light"></param>
        /// <param name="spot_light"></param>
        IEnumerator LightingSwitchAsync(bool value, ArraySegment<PointLight> point_light, ArraySegment<SpotLight> spot_light)
        {
            // Only one coroutine runs at a time; a call while another is active ends without
            // touching any light.
            if (tokenSource != null) { yield break; }
            tokenSource = new CancellationTokenSource();

            for(int ii= point_light.Offset; ii< (point_light.Offset+ point_light.Count); ++ii)
            {
                // Cancellation is checked before each light, and tokenSource is cleared when it is
                // seen.
                if (tokenSource.Token.IsCancellationRequested == true) { tokenSource = null; yield break; }
                point_light.Array[ii].gameObject.SetActive(value);
                // One light changes per frame, point lights first, so 3 point and 2 spot lights
                // take 5 frames.
                yield return null;
            }

            for (int ii = spot_light.Offset; ii < (spot_light.Offset + spot_light.Count); ++ii)
            {
                if (tokenSource.Token.IsCancellationRequested == true) { tokenSource = null; yield break; }
                spot_light.Array[ii].gameObject.SetActive(value);
                yield return null;
            }

            tokenSource = null;
        }
    }
}
