/*
 * Activates one of several post-processing setting objects and keeps ambient occlusion on the
 * active profile in step with EffectManager.AmbientOcclusionEnabled. Awake collects the four
 * serialized objects into an array. Each Set_ method activates its object, deactivates the others,
 * caches that object's volume, shared profile and AmbientOcclusion setting, and applies the
 * current flag. Start selects as3DViewer, then subscribes so later changes to the flag reach the
 * cached setting.
 */
using Assets.Scripts.Core;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Assets.Scripts.PostProcess
{
    public class PostProcessControl : MonoBehaviour
    {
        [Header("Post-Process Settings")]
        [SerializeField]
        private GameObject as3DPlayer;
        [SerializeField]
        private GameObject asVRPlayer_Main;
        [SerializeField]
        private GameObject asVRPlayer_sub;
        [SerializeField]
        private GameObject as3DViewer;
        private GameObject[] settings;

        // 現在アクティブになっている設定に紐づくもの
        private PostProcessVolume currentVolume;
        private PostProcessProfile currentProfile;

        private AmbientOcclusion ambientOcclusionSetting;



        void Awake()
        {
            //有効化を切り替えるための、要素が1列になった配列をつくる 
            settings = new GameObject[] { as3DPlayer, asVRPlayer_Main, asVRPlayer_sub, as3DViewer };

        }

        void Start()
        {
            Set_Default();
            // アンビエントオクルージョン切り替え処理
            EffectManager.AmbientOcclusionEnabled.Subscribe(x =>
            {
                // Null when the active object has no volume or profile, or its profile has no
                // AmbientOcclusion effect.
                if (ambientOcclusionSetting == null) return;
                // The setting comes from sharedProfile, so the change is made on the profile asset
                // that every volume using it shares.
                ambientOcclusionSetting.enabled.value = x;
            });
        }

        public void Set_Default()
        {
            GameObject setting = as3DViewer;
            SetActiveSetting(setting);
        }

        public void Set_AsVRPlayer_Main()
        {
            SetActiveSetting(asVRPlayer_Main);
        }

        public void Set_AsVRPlayer_Sub()
        {
            SetActiveSetting(asVRPlayer_sub);
        }

        private void SetActiveSetting(GameObject setting)
        {
            // A null target leaves every object in its current active state.
            if (setting == null) return;
            // Serializes switches so two callers cannot interleave their activate and deactivate
            // passes.
            lock (lockObj)
            {
                SetActiveVolume(setting, settings);
            }
        }

        private void SetActiveVolume(GameObject setting, GameObject[] settings)
        {
            foreach (var postProcessSetting in settings)
            {
                // A null entry is skipped so that later entries are still enabled or disabled.
                if (postProcessSetting == null) continue;

                // Compares by object reference, so only the exact object passed in is activated.
                if (postProcessSetting == setting)
                {
                    postProcessSetting.SetActive(true);
                    currentVolume = postProcessSetting.GetComponent<PostProcessVolume>();
                    currentProfile = currentVolume?.sharedProfile;
                    // GetSetting returns null when the profile does not contain that effect.
                    ambientOcclusionSetting = currentProfile?.GetSetting<AmbientOcclusion>();
                    if (ambientOcclusionSetting != null)
                        ambientOcclusionSetting.enabled.value = EffectManager.AmbientOcclusionEnabled.Value;
                }
                else
                {
                    postProcessSetting.SetActive(false);
                }
            }
        }

        readonly object lockObj = new object();
    }
}
