/*
 * Runs the sun simulation. It positions and brightens a directional light and sets Unity's ambient
 * colors for a simulated time of day. In manual mode the time follows the slider; in auto-play it
 * steps five simulated minutes at a time and wraps around the 4:00 to 20:00 hours. Update calls
 * whichever driver execSim holds, resyncs the slider to the manual time and rewrites the date and
 * time text. StartSimulation and StopSimulation copy between separate manual and playback
 * hour/minute pairs. The simulation also turns itself off when another feature announces that it
 * is switching on, or when the tool menu is hidden.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.PhotoWall;
using Assets.Scripts.VRMode;

using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.SolarSimulation
{
    public class SolarOperation : SingletonMonoBehaviour<SolarOperation>
    {
        /// <summary>
        /// Seconds per hour and per minute; the slider value is a time of day in seconds.
        /// </summary>
        private readonly static float HOUR_TO_SEC_F = 3600f;
        private readonly static float MINUTE_TO_SEC_F = 60f;
        private readonly static int HOUR_TO_SEC = 3600;
        private readonly static int MINUTE_TO_SEC = 60;

        // 光源の強さ
        private readonly static float INTENSITY = 1.3f;

        // 影の暗さ 平行光源の影の部分はこの値と黒の加重平均が出力される 0で影を落とさない
        private readonly static float SHADOW_STRENGTH = 1f;

        /// <summary>
        /// Each ambient gray is (BASE + FACTOR * f) / 255, where f lies between 0 and 1 and comes
        /// from the time. For example, the normal pair gives 240/255 at noon and 48/255 at 4:00 and
        /// 20:00.
        /// </summary>
        private readonly static float ENV_LIGHT_ROOM_LIGHTING_BASE = 192f;  //室内の基準光度
        private readonly static float ENV_LIGHT_ROOM_LIGHTING_FACTOR = 16f; //室内の明るさの影響度
        private readonly static float ENV_LIGHT_NORMAL_BASE = 240f;         //標準の基準光度
        private readonly static float ENV_LIGHT_NORMAL_FACTOR = -192f;      //標準の明るさの影響度
        private readonly static float ENV_LIGHT_OUTSIDE_BASE = 160f;        //屋外の基準光度
        private readonly static float ENV_LIGHT_OUTSIDE_FACTOR = -144f;     //屋外の明るさの影響度

        // 地面側の環境光の色調整係数
        private readonly static float ENV_GROUND_COLOR_FACTOR = 0.7f;

        /// <summary>
        /// Divides the auto-play step interval, so 1 gives one step every 0.05 s and 10 gives one
        /// every 0.005 s.
        /// </summary>
        [Range(1f, 10f)]
        public float simulation_speed = 1f;

        // 再生方向
        private int direction = 1;

        // 太陽
        public Light directional_light;

        public Slider slider;

        // バックグラウンド
        public Image background;

        // 情報エリア
        public Text informationArea;

        // 情報エリアVR
        public Text informationAreaVR;

        // シミュレーションオプション
        public GameObject option;

        public static readonly string POPUP = "太陽光\nシミュレーション";

        // 現在時間（手動時）
        private int manual_hour = 12;

        // シミュレーション時間
        private int sim_hour = 4;

        // 環境光の維持率
        [Range(1f, 10f)]
        public float ambientLow = 1f;

        // 影の強さ
        [Range(0f, 10f)]
        public float lowIntensity = 1f;


        /// <summary>
        /// Set by SwitchOnOff and cleared by OnCollisionFuncPreviousSwitch;
        /// SolarSimulationModeButton polls it every frame to tint itself.
        /// </summary>
        public bool IsOn { get; private set; }
        /// <summary>
        /// Raised before the new state is applied, while OnSwitch is raised afterwards; both carry
        /// the requested flag.
        /// </summary>
        public static event Action<bool> OnPreviousSwitch;
        public static event Action<bool> OnSwitch;

        // 処理間隔時間
        private float interval;

        // 動作モード
        private SolarSimulator.MODE mode;

        
        /// <summary>
        /// Minute halves of the manual and playback times. Both start at 0, so the initial time is
        /// 12:00.
        /// </summary>
        private int manual_minute;
        private int sim_minute;

        //
        // 状態
        //

        private delegate bool ExecuteSimulation();
        /// <summary>
        /// Holds either ManualPlay or AutoPlay. StartSimulation and OnSliderValueChanged compare it
        /// with a fresh delegate, which is equal when the method and the target are the same.
        /// </summary>
        private ExecuteSimulation execSim;


        //
        // 初期化処理 関連
        //

        private void Start()
        {
            // MonoBehaviourを継承しているので直接関数渡し

            // デフォルトは手動にしておく
            execSim = new ExecuteSimulation(ManualPlay);

            // Aligns the playback time with the manual time, so the first frame shows 12:00.
            sim_hour = manual_hour;
            sim_minute = manual_minute;

            // 影強さ設定
            directional_light.shadowStrength = SHADOW_STRENGTH;

            // 協調動作用登録
            DanmenModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            MaterialModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorCoordinate.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorChange.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            PhotoWallOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;

            ToolShowModeManager.OnSetToolShowMode += OnSetToolShowMode;
        }

        private void OnDestroy()
        {
            // 協調動作用解除
            DanmenModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            MaterialModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorCoordinate.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorChange.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            PhotoWallOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;

            ToolShowModeManager.OnSetToolShowMode -= OnSetToolShowMode;
        }


        //
        // 更新処理 関連
        //

        // 毎フレーム呼ばれる
        void Update()
        {
            // Null only before Start has run.
            if (execSim == null)
            {
                return;
            }

            // A driver that returns true snaps the slider to the manual time and falls back to
            // manual play.
            if (execSim.Invoke())
            {
                slider.value = (manual_hour * HOUR_TO_SEC_F) + (manual_minute * MINUTE_TO_SEC_F);
                execSim = new ExecuteSimulation(ManualPlay);
            }

            // 実行中にカーソルが動いていても正しいスライダー位置を表示する
            slider.value = (manual_hour * HOUR_TO_SEC_F) + (manual_minute * MINUTE_TO_SEC_F);

            DisplayInformation();
        }


        //
        // 他機能協調処理
        //
        private void OnCollisionFuncPreviousSwitch(bool flag)
        {
            // Only the on announcement matters. This turns the simulation off without raising
            // OnPreviousSwitch or OnSwitch, unlike SwitchOnOff(false).
            if (flag)
            {
                IsOn = false;

                // 可視化モードが変化したらOFF
                if (!XRLib.GetXRRunning())
                {
                    background.gameObject.SetActive(false);
                    option.SetActive(false);
                }
                else
                {
                    SingletonMonoBehaviour<VRSolarSimulation>.Instance.SwitchOnOff(false);
                }
            }
        }

        //
        // 各モードのドライバ
        //

        // 自動再生
        private bool AutoPlay()
        {
            // A step happens only once enough frame time has built up, and the counter is reset
            // after each step, so there is at most one step per frame.
            interval += Time.deltaTime;

            if (interval > 0.05f / this.simulation_speed)
            {
                interval = 0f;

                // Lighting is applied for the current playback time before the time advances, so
                // each step shows the time it started at.
                var position = SolarSimulator.Orientation(mode, sim_hour, sim_minute);
                UpdateSunIntensity(position);
                UpdateEnvironmentLighting(sim_hour, sim_minute);

                if (direction > 0)
                {
                    // Forward: 8:55 becomes 9:00, and from 20:55 the time wraps to 4:00.
                    if (sim_minute >= 55)
                    {
                        sim_minute = 0;

                        if (sim_hour >= 20)
                        {
                            sim_hour = 4;

                            return false;
                        }

                        ++sim_hour;
                    }
                    else
                    {
                        sim_minute += 5;
                    }
                }
                else
                {
                    // Backward: 8:05 sets minute 60 and hour 7, and the next step lands on 7:55.
                    // From 4:05 or earlier the hour wraps to 20 with minute 60, and the next step
                    // gives 20:55.
                    if (sim_minute <= 5)
                    {
                        sim_minute = 60;

                        if (sim_hour <= 4)
                        {
                            sim_hour = 20;

                            return false;
                        }

                        --sim_hour;
                    }
                    else
                    {
                        sim_minute -= 5;
                    }
                }

                return false;
            }

            return false;
        }

        // 手動再生
        private bool ManualPlay()
        {
            // In manual mode, every frame recomputes the light from the slider's time and mirrors
            // it into the playback time, which DisplayInformation shows.
            var position = SolarSimulator.Orientation(mode, manual_hour, manual_minute);
            UpdateSunIntensity(position);
            UpdateEnvironmentLighting(manual_hour, manual_minute);

            sim_hour = manual_hour;
            sim_minute = manual_minute;

            return false;
        }

        // 太陽の向きと光度の計算
        private void UpdateSunIntensity(SolarSimulator.SUN_POSITION position)
        {
            // 大気中の光の量（分散とか吸収とか）などでシミュレーションどおりにならないのでそれで後で調整

            Quaternion rotation = SolarSimulator.PositionToQuaternion(position);
            directional_light.transform.rotation = rotation;

            // The sun's elevation is the X Euler angle after MathLib.Deg360To180, clamped to 0..90
            // so that a sun below the horizon gives zero intensity.
            var angleX = MathLib.Deg360To180(rotation.eulerAngles.x);

            if (angleX > 90f)
            {
                angleX = 90f;
            }
            if (angleX < 0f)
            {
                angleX = 0f;
            }
            float rad = angleX * Mathf.Deg2Rad;

            // Intensity is 1.3 * sqrt(sin(elevation)), so at 30° it is 1.3 * 0.707 ≈ 0.92. With
            // shadows disabled, lowIntensity scales it further.
            if (QualitySettings.shadows == ShadowQuality.Disable)
            {
                directional_light.intensity = INTENSITY * lowIntensity * Mathf.Sqrt(Mathf.Sin(rad));
            }
            else
            {
                directional_light.intensity = INTENSITY * Mathf.Sqrt(Mathf.Sin(rad));
            }
        }

        // 環境光の計算
        private void UpdateEnvironmentLighting(int hour, int minute)
        {
            // 時刻を分に直す
            float time = hour * MINUTE_TO_SEC_F + minute;

            // 4時から20時までを角度に換算する（正午で0、4時と20時でπ/2）
            float rad = Mathf.Abs(1 - (time - 240) / 480) * Mathf.PI / 2;

            // Example at 8:00: time is 480, rad is abs(1 - 0.5) * π/2 = π/4 and its sine is 0.707.
            // The lit-room case gives (192 + 16*0.707)/255 ≈ 0.80. The normal case uses f =
            // (0.707-0.5)*2 ≈ 0.41 for (240 - 192*0.41)/255 ≈ 0.63, and the outside case gives
            // (160 - 144*0.41)/255 ≈ 0.39.
            Color currentAmbient;

            // 再生時の視点を取得して、
            // 視点がシーン光の影響下にあるかを確認する
            Vector3 eyePosition = Camera.main.transform.position;
            // SceneData may be null, and the light then counts as off.
            var sceneData = SingletonMonoBehaviour<Main>.Instance.SceneData;
            bool isLigthOn = sceneData?.IsLightOn ?? false;

            // 再生時に自己位置情報が登録されているか、
            // 視点位置が屋内であるかを確認する
            bool isInside = CurrentSelfPosition.IsRegistered() && CurrentSelfPosition.IsInside(eyePosition);

            // 視点がシーン光の影響下ならシーン光の設定値に従って明るく照らす
            if (isLigthOn && isInside)
            {
                float factor = Mathf.Sin(rad);
                float gray = (ENV_LIGHT_ROOM_LIGHTING_BASE + ENV_LIGHT_ROOM_LIGHTING_FACTOR * factor) / 255f;
                currentAmbient = new Color(gray, gray, gray);
            }
            // 視点の外にいても室外の箱内で再生する状況である場合は標準の環境光を照らす
            else if (!isLigthOn && isInside)
            {
                // f stays 0 while the time is within 160 minutes of noon (9:20 to 14:40), so
                // midday keeps the base gray and the light darkens only toward 4:00 and 20:00.
                float factor = Mathf.Max(Mathf.Sin(rad) - 0.5f, 0) * 2;
                float gray = (ENV_LIGHT_NORMAL_BASE + ENV_LIGHT_NORMAL_FACTOR * factor) / 255f;
                currentAmbient = new Color(gray, gray, gray);
            }
            // 視点が屋内エリアの外であるならば、
            // 太陽光による環境光の影響度の変化を大きくする
            else
            {
                float factor = Mathf.Max(Mathf.Sin(rad) - 0.5f, 0) * 2;
                // Outside the indoor area the range is widest, from 160/255 at midday down to
                // 16/255 at 4:00 and 20:00.
                float gray = (ENV_LIGHT_OUTSIDE_BASE + ENV_LIGHT_OUTSIDE_FACTOR * factor) / 255;
                currentAmbient = new Color(gray, gray, gray);
            }

            // Indoors with shadows disabled, all three colors are divided by ambientLow, so a
            // value of 2 halves them.
            if (QualitySettings.shadows == ShadowQuality.Disable && isInside)
            {
                RenderSettings.ambientSkyColor = currentAmbient / ambientLow;
                RenderSettings.ambientEquatorColor = currentAmbient / ambientLow;
                RenderSettings.ambientGroundColor = (currentAmbient * ENV_GROUND_COLOR_FACTOR) / ambientLow;

            }
            else
            {
                RenderSettings.ambientSkyColor = currentAmbient;
                RenderSettings.ambientEquatorColor = currentAmbient;
                RenderSettings.ambientGroundColor = currentAmbient * ENV_GROUND_COLOR_FACTOR;
            }
        }


        //
        // ツールボタンから呼ばれる処理
        // (コールバック経由)
        //

        // シミュレーションモードが変更された
        public void OnStarted(SolarSimulator.MODE mode)
        {
            // Stores the mode used by SolarSimulator.Orientation and refreshes the option buttons'
            // highlight.
            this.mode = mode;

            option.GetComponent<SolarOptions>().ModeChanged(mode);
        }

        //
        // UIから呼ばれる処理
        //

        // 再生開始
        public void StartSimulation(int direction)
        {
            this.direction = direction;

            // 手動の場合はシミュレーション開始位置を変更する
            if (execSim != new ExecuteSimulation(AutoPlay))
            {
                sim_hour = manual_hour;
                sim_minute = manual_minute;

                execSim = new ExecuteSimulation(AutoPlay);
            }
        }

        // 再生停止
        public void StopSimulation()
        {
            // Copying back keeps the manual time where playback stopped, and Update then writes
            // that time to the slider.
            manual_hour = sim_hour;
            manual_minute = sim_minute;

            execSim = new ExecuteSimulation(ManualPlay);
        }

        // スライダー
        public void OnSliderValueChanged()
        {
            // Only manual mode takes its time from the slider.
            if (execSim == new ExecuteSimulation(ManualPlay))
            {
                // Leftover seconds are dropped: 45000 gives hour 12 and a remainder of 1800, which
                // gives minute 30.
                int value = (int)slider.value;
                int hour = (value / HOUR_TO_SEC);
                value %= HOUR_TO_SEC;
                int minute = (value / MINUTE_TO_SEC);

                manual_hour = hour;
                manual_minute = minute;
            }
        }

        // ON/OFF
        public void SwitchOnOff(bool flag)
        {
            // Announced before the state changes, so listeners see the request first; OnSwitch
            // follows once the UI matches.
            OnPreviousSwitch?.Invoke(flag);

            IsOn = flag;

            if (!XRLib.GetXRRunning())
            {
                background.gameObject.SetActive(flag);
                option.SetActive(flag);

                // On turn-on, the option buttons are highlighted again for the current mode.
                if (flag)
                {
                    option.GetComponent<SolarOptions>().ModeChanged(mode);
                }
            }
            else
            {
                SingletonMonoBehaviour<VRSolarSimulation>.Instance.SwitchOnOff(flag);
            }

            OnSwitch?.Invoke(flag);
        }

        // 情報表示の更新
        private void DisplayInformation()
        {
            // Shows the playback time, which ManualPlay keeps equal to the manual time. For
            // example, 8:05 is written as 08時05分 after the region, season and date.
            Core.SeasonData.DATE date = SolarSimulator.CurrentDate;

            var text = string.Format("{0} {1} {2:D}年{3:D2}月{4:D2}日 {5:D2}時{6:D2}分",
                    SolarSimulator.UserRegionName, date.season, date.year, date.month, date.day, sim_hour, sim_minute);

            // 情報エリア
            informationArea.text = text;

            // The VR text is updated only while XR is running.
            if (XRLib.GetXRRunning())
            {
                // 情報エリアVR
                informationAreaVR.text = text;
            }
        }

        // 二重保険用 これがないともってこれません
        public SolarSimulator.MODE GetCurrentMode()
        {
            return mode;
        }

        // 機能メニューとのモード協調動作
        void OnSetToolShowMode(ToolShowMode mode_new, ToolShowMode mode_old)
        {
            // モードが外れたらOFFるだけ
            if (IsOn && (mode_new == ToolShowMode.Hide))
            {
                SwitchOnOff(false);
            }
        }
    }
}
