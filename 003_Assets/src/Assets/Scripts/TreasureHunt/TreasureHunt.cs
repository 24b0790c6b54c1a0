/*
 * Drives the hunt as a phase machine: ChangePhase ends the old phase's child components, starts
 * the new phase's, then raises PhaseChanged. Run goes to Config and Exit back to Stop;
 * GetStartPosition picks where the hunt begins.
 */
using System;
using System.Linq;
using Assets.Scripts.Core.JsonData;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Thumbnail;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 宝探し（Canvas を持ち、子にフェーズを置く）
    /// </summary>
    public sealed class TreasureHunt : SingletonMonoBehaviour<TreasureHunt>
    {
        /// <summary>
        /// フェーズ変更イベント（新しいフェーズ, 古いフェーズ）
        /// </summary>
        public static event Action<TreasureHuntPhase, TreasureHuntPhase> PhaseChanged;

        /// <summary>
        /// Starts as Stop, so IsRunning is false until Run.
        /// </summary>
        public TreasureHuntPhase Phase { get; private set; } = TreasureHuntPhase.Stop;

        private ITreasureHuntPhase[] phases;

        protected override void Awake()
        {
            base.Awake();
            // Includes inactive children, so hidden phases are found; this runs once, so phases
            // added later are never called.
            phases = GetComponentsInChildren<ITreasureHuntPhase>(true);
        }

        /// <summary>
        /// 古いフェーズを終了し、新しいフェーズを開始する（同じフェーズならやり直し）
        /// </summary>
        public void ChangePhase(TreasureHuntPhase phase)
        {
            var old = Phase;
            // Asking for the current phase ends and then restarts its components, and PhaseChanged
            // still fires with equal arguments.
            foreach (var i in phases.Where(i => i.Phase == old)) i.OnPhaseEnd();
            Phase = phase;
            foreach (var i in phases.Where(i => i.Phase == phase)) i.OnPhaseStart();
            PhaseChanged?.Invoke(phase, old);
        }

        public bool IsRunning() => Phase != TreasureHuntPhase.Stop;

        public void Run() => ChangePhase(TreasureHuntPhase.Config);

        public void Exit() => ChangePhase(TreasureHuntPhase.Stop);

        /// <summary>
        /// 宝探しの開始位置。内観の先頭、無ければ初期視点、それも無ければ今のカメラ位置
        /// </summary>
        public static JsonCamera GetStartPosition()
        {
            var composer = As3DViewerThumbnailComposer.Instance;
            var camera = composer?.GetMainInsideViewCamera() ?? composer?.GetStartViewCamera();
            if (camera != null) return camera;

            // With no thumbnail camera, build one looking one unit ahead of Camera.main; a missing
            // main camera makes this throw.
            var main = Camera.main;
            var t = main.transform;
            return new JsonCamera { vposition = t.position, vto = t.position + t.forward, vup = t.up, viewing_angle = main.fieldOfView };
        }
    }
}
