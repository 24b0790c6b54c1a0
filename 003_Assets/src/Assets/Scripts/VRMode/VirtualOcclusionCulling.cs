/*
 * Reveals scene components by sweeping rays outward from an origin in all directions. It calls
 * Show(true) on each component that the scene data finds for a collider a ray hits. Each frame
 * covers one latitude ring of a unit sphere, working from bottom to top. A state machine moves
 * between idle, scanning and pause through StartScan, StopScan and ChangeState. Nothing runs until
 * Main reports that the scene data is ready.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.VRMode
{
    public class VirtualOcclusionCulling : SingletonMonoBehaviour<VirtualOcclusionCulling>
    {
        private enum State
        {
            idle,
            scanning,
            pause,
        }
        /// <summary>
        /// Spacing in radians between neighbouring rays along a ring, so a ring of radius 1 gets
        /// about 100 rays.
        /// </summary>
        private static readonly float ScanInterval = 0.02f * Mathf.PI;
        private static readonly float Ymin = -1f;
        private static readonly float Ymax = 1f;
        private static readonly float PauseInterval = 0f;
        /// <summary>
        /// 65535 sets bits 0 to 15, so rays test only layers 0 through 15.
        /// </summary>
        private static readonly int RaycastLayerMask = 65535;

        private State state;
        private float currentRate;
        private float pauseTime;
        private Vector3 scanOrigin;

        void Start()
        {
            state = State.idle;
            currentRate = 0.0f;
            scanOrigin = new Vector3(0.0f, 0.0f, 0.0f);
        }

        void Update()
        {
            if (!Main.Instance.IsReadySceneData)
                return;


            if (state == State.scanning)
            {
                // currentRate from 0 to 1 maps to heights from -1 to 1, and r = sqrt(1 - y²) keeps
                // each direction at unit length. For example, rate 0.5 gives y 0, r 1 and about
                // 100 rays, while rate 0 gives r 0 and no rays.
                var angleY = Ymin + (Ymax - Ymin) * currentRate;
                var r = Mathf.Sqrt(1f - Mathf.Pow(angleY, 2.0f));
                var num = (int)(2.0f * Mathf.PI * r / ScanInterval);
                var stepRad = 2 * Mathf.PI / num;
                var angleRad = 0.0f;

                for (int i = 0; i < num; ++i)
                {
                    var x = r * Mathf.Cos(angleRad);
                    var z = r * Mathf.Sin(angleRad);

                    var direction = new Vector3(x, angleY, z);
                    RaycastHit hit;
                    if (Physics.Raycast(
                        scanOrigin,
                        direction,
                        out hit,
                        30f,
                        RaycastLayerMask))
                    {
                        Core.StructData.Component component = new Core.StructData.Component();
                        if (Main.Instance.SceneData.GetComponentDataFromGameObject(
                                ref component,
                                hit.collider.gameObject))
                        {
                            component.Show(true);
                        }
                    }

                    angleRad += stepRad;
                }

                // Advancing 0.01 per frame completes a sweep in about 100 frames, after which the
                // scan pauses.
                currentRate += 0.01f;

                if (currentRate > 1.0f)
                {
                    ChangeState(State.pause);
                }
            }
            else if (state == State.pause)
            {
                // With PauseInterval 0, the first paused frame already restarts scanning from the
                // bottom, since ChangeState resets currentRate.
                pauseTime += Time.deltaTime;
                if (pauseTime >= PauseInterval)
                {
                    ChangeState(State.scanning);
                }
            }
        }

        public void StartScan(Vector3 origin)
        {
            DebugWindow.Logging.Debug("Call StartScan");
            scanOrigin = origin;
            ChangeState(State.scanning);
        }

        public void UpdateOrigin(Vector3 origin)
        {
            scanOrigin = origin;
        }

        public void StopScan()
        {
            ChangeState(State.idle);
        }

        /// <summary>
        /// Every transition resets progress and pause time, so calling StartScan during a sweep
        /// starts it over from the bottom.
        /// </summary>
        private void ChangeState(State newState)
        {
            DebugWindow.Logging.Debug("New Scan State : " + newState.ToString());
            state = newState;
            currentRate = 0.0f;
            pauseTime = 0.0f;
        }
    }
}
