/*
 * Drives a section-cut view of the scene data, either a horizontal cut at a chosen floor or a
 * vertical cut from one of four sides. A singleton made once through CreateInstance listens for
 * scene readiness and for the OnPreviousSwitch events of several other features, and switches
 * itself off whenever one of them turns on. It raises its own OnPreviousSwitch first, so those
 * features can do the same. SwitchOnOff, SetMode and SetRate change state and lead into
 * ApplySetting. ApplySetting turns Mode and Rate into a shader cut mode and a world position, sets
 * back-face blackening, and takes or releases the ambient-occlusion and scene-light locks under
 * FuncKey.Danmen.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core
{
    public sealed class DanmenModeManager : IDisposable {
        public static DanmenModeManager Instance { get; private set; }

        /// <summary>
        /// Must run before Instance is used; a second call throws while an instance exists, so the
        /// singleton is never replaced.
        /// </summary>
        public static void CreateInstance() {
            if ( Instance != null ) {
                throw new InvalidOperationException();
            }

            Instance = new DanmenModeManager();
        }

        /// <summary>
        /// Static events relayed to listeners: OnReady forwards scene readiness, OnPreviousSwitch
        /// fires before IsOn changes and OnSwitch after it, and OnSetMode and OnSetRate pass the
        /// new value first and the old one second.
        /// </summary>
        public static event Action<bool> OnReady;
        public static event Action<bool> OnPreviousSwitch;
        public static event Action<bool> OnSwitch;
        public static event Action<DanmenMode, DanmenMode> OnSetMode;
        public static event Action<float, float> OnSetRate;

        /// <summary>
        /// The subscriptions made here are removed only in Dispose; because the events are static,
        /// an instance that is never disposed stays reachable and keeps reacting to them.
        /// </summary>
        private DanmenModeManager() {
            Main.OnReadySceneData += this.OnReadySceneData;
            // 排他動作についての初期化
            MaterialModeManager.OnPreviousSwitch += this.OnCollisionFuncPreviousSwitch;
            SolarSimulation.SolarOperation.OnPreviousSwitch += this.OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorCoordinate.OnPreviousSwitch += this.OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorChange.OnPreviousSwitch += this.OnCollisionFuncPreviousSwitch;
            PhotoWall.PhotoWallOperation.OnPreviousSwitch += this.OnCollisionFuncPreviousSwitch;
        }

        public void Dispose() {
            // Releases any locks held under FuncKey.Danmen before detaching, so disposing while
            // the cut is on does not leave ambient occlusion disabled.
            this.ExclusiveUnlock();
            Main.OnReadySceneData -= this.OnReadySceneData;
            // 排他動作についての後始末
            MaterialModeManager.OnPreviousSwitch -= this.OnCollisionFuncPreviousSwitch;
            SolarSimulation.SolarOperation.OnPreviousSwitch -= this.OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorCoordinate.OnPreviousSwitch -= this.OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorChange.OnPreviousSwitch -= this.OnCollisionFuncPreviousSwitch;
            PhotoWall.PhotoWallOperation.OnPreviousSwitch -= this.OnCollisionFuncPreviousSwitch;
        }

        /// <summary>
        /// When scene data becomes unavailable, the cut is switched off before OnReady is raised,
        /// so its listeners already see IsOn as false.
        /// </summary>
        private void OnReadySceneData(bool flag) {
            // 条件反射的にオフに初期化する
            if ( flag == false ) {
                this.SwitchOff();
            }
            OnReady?.Invoke(flag);
        }

        /// <summary>
        /// 他機能が衝突する可能性のある未来視界モード（のAPI）が実行された
        /// </summary>
        private void OnCollisionFuncPreviousSwitch(bool flag) {
            // 他機能が排他に動作していればオフにする
            if ( flag ) {
                this.SwitchOff();
            }
        }

        /// <summary>
        /// Runs on every ApplySetting while on, so it can be called many times; the
        /// ambient-occlusion lock is a set entry, so repeat calls add nothing there.
        /// </summary>
        private void ExclusiveLock() {
            // アンビエント・オクルージョンをオフに
            EffectManager.LockAmbientOcclusion(FuncKey.Danmen);
            SceneLightManager.Instance.Lock(FuncKey.Danmen);
        }

        private void ExclusiveUnlock() {
            // アンビエント・オクルージョンをオンに
            EffectManager.UnlockAmbientOcclusion(FuncKey.Danmen);
            SceneLightManager.Instance.Unlock(FuncKey.Danmen, false);
        }

        /// <summary>
        /// 機能の準備が可能かのフラグ
        /// </summary>
        /// <value>true:準備可 false:準備否</value>
        public bool IsReady {
            // False both when Main has not been created and when its scene data is not ready.
            get { return Main.Instance?.IsReadySceneData ?? false; }
        }

        /// <summary>
        /// オン・オフ状態
        /// </summary>
        /// <value>true:オン false:オフ</value>
        public bool IsOn { get; private set; }

        /// <summary>
        /// None means no cut. F1 to F4 are horizontal cuts at a floor. Forward, Back, Left and
        /// Right are vertical cuts named relative to the scene front.
        /// </summary>
        public DanmenMode Mode { get; private set; }

        /// <summary>
        /// Fraction from 0 to 1 of the bounding box length that the cut has moved in from the face
        /// it starts at; ApplySetting holds the mapping.
        /// </summary>
        public float Rate { get; private set; }

        public void SwitchOn() {
            this.SwitchOnOff(true);
        }

        public void SwitchOff() {
            this.SwitchOnOff(false);
        }

        public void SwitchOnOff(bool flag) {
            // フラグの変化がなければ終了
            if ( this.IsOn == flag ) {
                return;
            }

            // Raised before IsOn changes, so subscribed features can turn themselves off first and
            // only one exclusive feature stays active.
            OnPreviousSwitch?.Invoke(flag);

            this.IsOn = flag;

            // Both branches reach ApplySetting, either directly or through SetMode, except when
            // switching off with Mode already None, where SetMode returns early.
            if ( flag ) {
                // オンを受信
                if ( this.Mode == DanmenMode.None ) {
                    // モードが無効になっていればデフォルトを適応
                    this.SetMode(DanmenMode.F1);
                }
                else {
                    // モードが有効だったのであればそのまま適応
                    this.ApplySetting();
                }
            }
            else {
                // オフに
                this.SetMode(DanmenMode.None);
            }

            OnSwitch?.Invoke(flag);
        }

        /// <summary>
        /// A floor mode resets Rate so the cut sits at that floor's height; side modes keep the
        /// current Rate.
        /// </summary>
        public void SetMode(DanmenMode mode) {
            // モードの変化がなければ終了
            if ( this.Mode == mode ) {
                return;
            }

            var oldMode = this.Mode;
            this.Mode = mode;

            // 割合の調整
            if ( this.IsReady && mode >= DanmenMode.F1 && mode <= DanmenMode.F4 ) {
                var allRange = Main.Instance.SceneData.GetBoundingBox();
                // This is the inverse of the F1–F4 formula in ApplySetting, passed without
                // applying so ApplySetting runs once below. Example: a y range of 0 to 10 and a
                // floor height of 3.5 give rate (10 - 3.5) / 10 = 0.65, and ApplySetting then
                // places the cut at 10 - 10 × 0.65 = 3.5. A height outside the y range gives a
                // rate outside 0 to 1, which SetRate rejects by throwing.
                this.SetRate((allRange.y.max - DanmenModeManager.GetDanmenHeight(this.Mode)) / allRange.y.Length, false); // 自分自身の面の設定
            }

            this.ApplySetting();
            OnSetMode?.Invoke(mode, oldMode);
        }

        public void SetRate(float rate) {
            this.SetRate(rate, true);
        }

        /// <summary>
        /// 割合をセットする
        /// </summary>
        private void SetRate(float rate, bool doApply) {
            // Both bounds are inclusive; 0 and 1 put the cut on the two opposite faces of the
            // bounding box.
            if ( rate < 0 || rate > 1f ) {
                throw new ArgumentOutOfRangeException();
            }

            // 値に変化がなければ終了
            if ( (this.Rate - rate).IsZero() ) {
                return;
            }

            var oldRate = this.Rate;
            this.Rate = rate;

            // セッティングの適応
            if ( this.IsReady && doApply ) {
                this.ApplySetting();
            }

            OnSetRate?.Invoke(this.Rate, oldRate);
        }

        /// <summary>
        /// ModeとRateを適応させる
        /// </summary>
        private void ApplySetting() {
            // Needs Main.Instance and its scene data to exist; this method does not check IsReady
            // itself.
            var data = Main.Instance.SceneData;
            var range = data.GetBoundingBox();

            // These defaults describe no cut, which is what gets sent while the mode is off.
            var shaderMode = ShaderDanmenMode.None;
            float position = 0;
            // セット
            if ( this.IsOn ) {
                switch ( this.Mode ) {
                    case DanmenMode.F1:
                    case DanmenMode.F2:
                    case DanmenMode.F3:
                    case DanmenMode.F4:
                        shaderMode = ShaderDanmenMode.YMax;
                        // Top-down cut: Rate 0 is the top of the box and Rate 1 the bottom.
                        // Example: a y range of 2 to 12 with Rate 0.3 gives 12 - 10 × 0.3 = 9.
                        position = range.y.max - range.y.Length * this.Rate;
                        break;
                    case DanmenMode.Forward:
                    case DanmenMode.Back:
                    case DanmenMode.Left:
                    case DanmenMode.Right:
                        // Rotate turns the front-relative side into a world direction, which picks
                        // the axis and the face the cut starts from, so Rate grows inward from
                        // that face. Example: with SceneFront Back, mode Left becomes Right, which
                        // gives XMax at x.max - x.Length × Rate.
                        var direction = Main.Instance.SceneFront.Rotate(this.Mode.ToHDirection());
                        switch ( direction ) {
                            case HDirection.Forward:
                                shaderMode = ShaderDanmenMode.ZMax;
                                position = range.z.max - range.z.Length * this.Rate;
                                break;
                            case HDirection.Back:
                                shaderMode = ShaderDanmenMode.ZMin;
                                position = range.z.min + range.z.Length * this.Rate;
                                break;
                            case HDirection.Left:
                                shaderMode = ShaderDanmenMode.XMin;
                                position = range.x.min + range.x.Length * this.Rate;
                                break;
                            case HDirection.Right:
                                shaderMode = ShaderDanmenMode.XMax;
                                position = range.x.max - range.x.Length * this.Rate;
                                break;
                            default:
                                throw new Exception();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("mode");
                }
            }

            // The result is pushed on every call, including the no-cut state, and that is how
            // switching off clears the cut.
            data.SetDanmen(shaderMode, position);

            // 裏面を黒くするかのフラグ
            data.SetBlackOnBackside(shaderMode != ShaderDanmenMode.None);

            // 排他動作のロック
            if ( this.IsOn ) {
                this.ExclusiveLock();
            }
            else {
                this.ExclusiveUnlock();
            }
        }

        /// <summary>
        /// 未来視界の指定した階層の床面基準の高さを求める
        /// </summary>
        private static float GetDanmenHeight(DanmenMode mode) {
            // Relies on F1 to F4 being declared one after another in DanmenMode.
            if ( mode < DanmenMode.F1 || mode > DanmenMode.F4 ) {
                throw new ArgumentOutOfRangeException(nameof(mode));
            }

            var floor = mode.ToFloor();
            var segment = CurrentSelfPosition.FloorSegments.FirstOrDefault(i => i.floor == floor);
            // A floor with no segment gives height 0 instead of an error.
            if ( segment == null ) {
                return 0;
            }

            // The cut sits 1 below floor_base + floor_height, but at least 0.5 above floor_base,
            // and for koyaura segments at most 1 above it. Example: floor_base 3 with floor_height
            // 2.8 gives 4.8, or 4 for koyaura; floor_height 1.2 gives 3.5 in both cases.
            var height = 0f;
            if ( segment.koyaura ) {
                height = segment.floor_base + Mathf.Min(Mathf.Max(segment.floor_height - 1, 0.5f), 1);
            }
            else {
                height = segment.floor_base + Mathf.Max(segment.floor_height - 1, 0.5f);
            }
            return height;
        }

        /// <summary>
        /// Floor modes pass Vector3.down. Side modes pass the opposite of the mode's world
        /// direction; for example, Forward with scene front Forward passes Vector3.back. Any other
        /// mode, None included, throws.
        /// </summary>
        public void MoveCamera(DanmenMode mode) {
            if ( mode >= DanmenMode.F1 && mode <= DanmenMode.F4 ) {
                Thumbnail.As3DViewerThumbnailComposer.Instance.MoveMainCameraToGaikanThumbnail(Vector3.down, false);
            }
            else if ( mode >= DanmenMode.Forward && mode <= DanmenMode.Right ) {
                var direction = Main.Instance.SceneFront.Rotate(mode.ToHDirection()).Reverse();
                Thumbnail.As3DViewerThumbnailComposer.Instance.MoveMainCameraToGaikanThumbnail(direction.ToVector3(), false);
            }
            else {
                throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        /// <summary>
        /// Returns true only for the eight listed types; every other type returns false.
        /// </summary>
        public static bool NeedBlackOnBackside(BuzaiType type) {
            var flag = false;
            switch ( type ) {
                case BuzaiType.外壁:
                case BuzaiType.内壁:
                case BuzaiType.外構:
                case BuzaiType.床:
                case BuzaiType.天井:
                case BuzaiType.屋根:
                case BuzaiType.樋:
                case BuzaiType.基礎:
                    flag = true;
                    break;
                // 一般的には背景にならないので無関係
                case BuzaiType.添景:
                // ガラスは背面に見える機会が非常に多く、許可・不許可の判断が困難なため除外
                case BuzaiType.ガラス:
                //	無関係
                default:
                    break;
            }
            return flag;
        }
    }

    /// <summary>
    /// Maps DanmenMode to a horizontal direction and to a floor number; each method throws for
    /// modes outside its four cases, None included.
    /// </summary>
    public static class DanmenModeExtensions {
        public static HDirection ToHDirection(this DanmenMode mode) {
            switch ( mode ) {
                case DanmenMode.Forward:
                    return HDirection.Forward;
                case DanmenMode.Back:
                    return HDirection.Back;
                case DanmenMode.Left:
                    return HDirection.Left;
                case DanmenMode.Right:
                    return HDirection.Right;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static int ToFloor(this DanmenMode mode) {
            switch ( mode ) {
                case DanmenMode.F1:
                    return 1;
                case DanmenMode.F2:
                    return 2;
                case DanmenMode.F3:
                    return 3;
                case DanmenMode.F4:
                    return 4;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
