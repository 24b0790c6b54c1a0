/*
 * Switches every part and billboard in the loaded scene between normal, skeleton and white-model
 * materials. MaterialModeParams holds BuzaiType target sets, indexed by the modeNo passed to
 * MaterialModeManager.SetMode. The manager is a single instance made by CreateInstance. It listens
 * to Main's scene-ready event and to the pre-switch events of DanmenModeManager, SolarOperation,
 * ColorCoordinate, ColorChange and PhotoWallOperation, and falls back to 標準 whenever one of them
 * reports true. SetMode stores the new mode, raises its own events around the change, and applies
 * materials only while scene data is ready.
 */
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// マテリアルモードの詳細
    /// </summary>
    public static class MaterialModeParams
    {
        /// <summary>
        /// 表示対象
        /// </summary>
        private static readonly BuzaiType[] SkeletonTargets1 = new BuzaiType[]
        {
            BuzaiType.外壁,
        };

        /// <summary>
        /// 表示対象
        /// </summary>
        public static readonly BuzaiType[][] SkeletonTargets = new BuzaiType[][]
        {
            SkeletonTargets1,
        };

        /// <summary>
        /// 表示対象
        /// </summary>
        private static readonly BuzaiType[] WhiteTargets1 = new BuzaiType[]
        {
            BuzaiType.外壁,
            BuzaiType.内壁,
            BuzaiType.外構,

            BuzaiType.床,
            BuzaiType.天井,
            BuzaiType.屋根,

            BuzaiType.建具,
            BuzaiType.階段,
            BuzaiType.部品,
            BuzaiType.意匠,
            BuzaiType.樋,
            
            BuzaiType.柱,
            BuzaiType.基礎,

            BuzaiType.添景,
            BuzaiType.ガラス,
        };

        /// <summary>
        /// 表示対象
        /// </summary>
        public static readonly BuzaiType[][] WhiteTargets = new BuzaiType[][]
        {
            WhiteTargets1,
        };
    }

    /// <summary>
    /// マテリアルモードの管理処理
    /// </summary>
    public sealed class MaterialModeManager : IDisposable
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        public static MaterialModeManager Instance
        {
            get; private set;
        }

        /// <summary>
        /// インスタンスの作成
        /// </summary>
        public static void CreateInstance()
        {
            // A second call throws InvalidOperationException, so at most one manager and one set
            // of event subscriptions exists at a time.
            if (Instance != null) { throw new InvalidOperationException(); }
            Instance = new MaterialModeManager();
        }

        /// <summary>
        /// 準備完了時のイベント
        /// </summary>
        public static event Action<bool> OnReady;

        /// <summary>
        /// 切替前のイベント
        /// </summary>
        public static event Action<bool> OnPreviousSwitch;

        /// <summary>
        /// 切替後のイベント
        /// </summary>
        public static event Action<bool> OnSwitch;

        /// <summary>
        /// モード変更時のイベント
        /// </summary>
        public static event Action<MaterialMode, MaterialMode> OnSetMode;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MaterialModeManager()
        {
            // Each subscription made here is removed one for one in Dispose.
            Main.OnReadySceneData += OnReadySceneData;
            DanmenModeManager.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            SolarSimulation.SolarOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorCoordinate.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorChange.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
            PhotoWall.PhotoWallOperation.OnPreviousSwitch += OnCollisionFuncPreviousSwitch;
        }

        /// <summary>
        /// インスタンス破棄時の処理
        /// </summary>
        public void Dispose()
        {
            Main.OnReadySceneData -= OnReadySceneData;
            DanmenModeManager.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            SolarSimulation.SolarOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorCoordinate.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            ColorArrangement.ColorChange.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
            PhotoWall.PhotoWallOperation.OnPreviousSwitch -= OnCollisionFuncPreviousSwitch;
        }

        /// <summary>
        /// シーンデータ準備完了時の処理
        /// </summary>
        private void OnReadySceneData(bool flag)
        {
            // When flag is false the mode drops to None, which changes no materials, before
            // OnReady is forwarded.
            if(flag==false)
            {
                SetMode(MaterialMode.None, 0);
            }
            OnReady?.Invoke(flag);
        }

        /// <summary>
        /// Receives the pre-switch events of the features hooked in the constructor; when one
        /// reports true, this manager is set back to 標準, so IsOn becomes false.
        /// </summary>
        private void OnCollisionFuncPreviousSwitch(bool flag)
        {
            if(flag==true)
            {
                SetMode(MaterialMode.標準, 0);
            }
        }

        /// <summary>
        /// 準備完了
        /// </summary>
        public bool IsReady { get { return Main.Instance?.IsReadySceneData == true; } }

        /// <summary>
        /// 有効か
        /// </summary>
        public bool IsOn { get { return Mode != MaterialMode.None && Mode != MaterialMode.標準; } }

        /// <summary>
        /// 現在のモード
        /// </summary>
        /// <remarks>
        /// ロック有無に関わらず共通で利用するため、状態は領域外で保持する(Colorなどは子下要素に保持する場合あり)
        /// </remarks>
        public MaterialMode Mode { get; private set; }

        /// <summary>
        /// モードの変更
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="modeNo"></param>
        public void SetMode(MaterialMode mode, int modeNo)
        {
            // Setting the same mode returns at once, even with a different modeNo, and raises no
            // events.
            if (Mode == mode) { return; }

            MaterialMode old = Mode;
            bool isOn = IsOn;

            // Order: Mode changes first, OnPreviousSwitch fires only if IsOn flips, materials are
            // applied, then OnSetMode, and OnSwitch again only on a flip; 標準 to スケルトン raises all
            // three, スケルトン to 白模型 raises only OnSetMode.
            Mode = mode;
            if (IsOn != isOn) { OnPreviousSwitch?.Invoke(IsOn); }

            // Before the scene is ready, only the mode and the events change here.
            if (IsReady == true)
            {
                switch (mode)
                {
                    case MaterialMode.None: break;
                    case MaterialMode.標準: SetNormalMode(); break;
                    case MaterialMode.スケルトン:
                        // Each target array holds one set, so 0 is the only valid modeNo; an
                        // invalid one throws after Mode has been set and OnPreviousSwitch raised,
                        // and OnSetMode and OnSwitch are then skipped.
                        if (modeNo < 0 || modeNo >= MaterialModeParams.SkeletonTargets.Length) { throw new ArgumentOutOfRangeException("modeNo"); }
                        SetSkeletonMode(MaterialModeParams.SkeletonTargets[modeNo]);
                        break;
                    case MaterialMode.白模型:
                        if (modeNo < 0 || modeNo >= MaterialModeParams.WhiteTargets.Length) { throw new ArgumentOutOfRangeException("modeNo"); }
                        // modeNo is only range-checked here; the white material is applied with
                        // every BuzaiType value rather than the WhiteTargets set.
                        var buzaiTypes = (BuzaiType[])Enum.GetValues(typeof(BuzaiType));
                        SetWhiteMode(buzaiTypes);
                        break;
                    default: throw new ArgumentOutOfRangeException("mode");
                }
            }

            OnSetMode?.Invoke(mode, old);
            if (IsOn != isOn) { OnSwitch?.Invoke(IsOn); }
        }

        /// <summary>
        /// 標準の適用
        /// </summary>
        private void SetNormalMode()
        {
            var scene = Main.Instance.SceneData;

            // Each part gets ResetMaterial, ResetUVs and then RestoreMaterial, in that order.
            for (int ii = 0; ii < scene.parts.Count; ii++)
            {
                scene.parts.items[ii].ResetMaterial(scene);
                scene.parts.items[ii].ResetUVs();
                scene.parts.items[ii].RestoreMaterial();
            }

            // Billboards leave white-model mode and return to full opacity.
            for (int ii = 0; ii < scene.billboards.Count; ii++)
            {
                scene.billboards.items[ii].SetWhiteModelMode(false);
                scene.billboards.items[ii].SetMaterialAlpha(1.0f);
            }
        }

        /// <summary>
        /// スケルトンの適用
        /// </summary>
        /// <param name="targets"></param>
        private void SetSkeletonMode(BuzaiType[] targets)
        {
            // Fresh copies of both materials are made on every call and shared by all parts that
            // receive them.
            var mat1 = UnityEngine.Object.Instantiate<Material>(Resources.Load<Material>("Materials/Skeleton"));
            var mat2 = UnityEngine.Object.Instantiate<Material>(Resources.Load<Material>("Materials/NoDraw"));
            var scene = Main.Instance.SceneData;

            for (int ii = 0; ii < scene.parts.Count; ii++)
            {
                // ReserveMaterial is called on every part before any branch can change its
                // material.
                scene.parts.items[ii].ReserveMaterial();

                var buzaiType = scene.parts.items[ii].BuzaiType;
                // Glass is checked before the target list and always gets NoDraw, so it is hidden
                // even when listed as a target.
                if (buzaiType == BuzaiType.ガラス)
                {
                    scene.parts.items[ii].ChangeMaterial(mat2);
                }
                else if (targets.Contains(buzaiType))
                {
                    scene.parts.items[ii].ChangeMaterial(mat1);
                }
                else
                {
                    // Parts outside the targets are reset to their scene material and UVs.
                    scene.parts.items[ii].ResetMaterial(scene);
                    scene.parts.items[ii].ResetUVs();
                }
            }

            // Billboards take the skeleton material's alpha only when 添景 is a target; the one
            // skeleton set lists only 外壁, so they stay at 1.0.
            float billboardAlpha = (targets.Contains(BuzaiType.添景)) ? mat1.color.a : 1.0f;
            for (int ii = 0; ii < scene.billboards.Count; ii++)
            {
                scene.billboards.items[ii].SetWhiteModelMode(false);
                scene.billboards.items[ii].SetMaterialAlpha(billboardAlpha);
            }
        }

        /// <summary>
        /// 白模型の適用
        /// </summary>
        /// <param name="targets"></param>
        private void SetWhiteMode(BuzaiType[] targets)
        {
            // The same per-part pattern as SetSkeletonMode, with the White material for targets.
            var mat1 = UnityEngine.Object.Instantiate<Material>(Resources.Load<Material>("Materials/White"));
            var mat2 = UnityEngine.Object.Instantiate<Material>(Resources.Load<Material>("Materials/NoDraw"));
            var scene = Main.Instance.SceneData;

            for (int ii = 0; ii < scene.parts.Count; ii++)
            {
                scene.parts.items[ii].ReserveMaterial();

                var buzaiType = scene.parts.items[ii].BuzaiType;
                if (buzaiType == BuzaiType.ガラス)
                {
                    scene.parts.items[ii].ChangeMaterial(mat2);
                }
                else if (targets.Contains(buzaiType))
                {
                    scene.parts.items[ii].ChangeMaterial(mat1);
                }
                else
                {
                    scene.parts.items[ii].ResetMaterial(scene);
                    scene.parts.items[ii].ResetUVs();
                }
            }

            // SetMode passes every BuzaiType, so 添景 is included and all billboards switch to
            // white-model mode at full opacity.
            bool billboardWhiteMode = targets.Contains(BuzaiType.添景);
            for (int ii = 0; ii < scene.billboards.Count; ii++)
            {
                scene.billboards.items[ii].SetWhiteModelMode(billboardWhiteMode);
                scene.billboards.items[ii].SetMaterialAlpha(1.0f);
            }
        }
    }
}
