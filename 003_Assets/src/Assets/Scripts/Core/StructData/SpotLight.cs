/*
 * Describes one spot light and creates its GameObject from a Resources prefab. It copies
 * intensity, color, shadows, angle, position and aim onto the prefab's Light and logs the result,
 * and ReleaseObject destroys the object. Because this is a struct, the assigned gameObject
 * persists only on the variable the methods are called on.
 */
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    public struct SpotLight
    {
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/SpotLight");

        public GameObject gameObject;
        public string name;
        public string article_name;
        public float intensity;
        public string color;
        public bool shadow_mode;
        public float spot_angle;
        public Vector3 position;
        public Vector3 to;

        public override string ToString()
        {
            return string.Format("{0}:{1}({2})", name, article_name, gameObject?.GetInstanceID());
        }

        /// <summary>
        /// GameObjectの解放
        /// </summary>
        public void ReleaseObject()
        {
            if (gameObject == null)
            {
                return;
            }
            Object.Destroy(gameObject);
            gameObject = null;
        }

        /// <summary>
        /// GameObjectの生成
        /// </summary>
        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            // The prefab must carry a Light component, which the following lines configure.
            gameObject = UnityEngine.Object.Instantiate(prefab);
            gameObject.name = name;
            gameObject.transform.parent = parentObject.transform;

            //SpotLightにCommon_Core_JsonDataの情報をSet
            UnityEngine.Light light = gameObject.GetComponent<UnityEngine.Light>();
            light.intensity = ConvertIntensity(this.intensity);
            // The color string is parsed as an HTML color such as '#FF8800' or 'red'; anything
            // that does not parse falls back to white.
            light.color = ColorUtility.TryParseHtmlString(color, out Color resultColor)
                ? resultColor
                : Color.white;
            // Any light with shadows enabled gets soft shadows; hard shadows are never chosen.
            light.shadows = shadow_mode ? UnityEngine.LightShadows.Soft : UnityEngine.LightShadows.None;
            light.spotAngle = this.spot_angle;
            light.transform.position = this.position;
            // Position is set before LookAt, so the light aims from its final position toward the
            // target.
            gameObject.transform.LookAt(this.to);

            // ログ出力
            DebugWindow.Logging.Debug("<<< Spot Light Information >>>");
            DebugWindow.Logging.Debug("name : " + gameObject.name);
            DebugWindow.Logging.Debug("article name : " + article_name);
            DebugWindow.Logging.Debug("intensity : " + light.intensity);
            DebugWindow.Logging.Debug("color : " + light.color);
            DebugWindow.Logging.Debug("shadow type : " + light.shadows);
            DebugWindow.Logging.Debug("spot angle : " + light.spotAngle);
            DebugWindow.Logging.Debug("position : " + light.transform.position);
            DebugWindow.Logging.Debug("direction : " + this.to);
        }

        ///<summary>
        /// コンテンツ管理上のライト強度との差異を保管
        ///</summary>
        private float ConvertIntensity(float original)
        {
            // Halves positive values and turns zero or negative ones into 0, so 3.0 becomes 1.5
            // and -1 becomes 0.
            return original > 0.0f ? original * 1.0f / 2.0f : 0.0f;
        }
    }
}
