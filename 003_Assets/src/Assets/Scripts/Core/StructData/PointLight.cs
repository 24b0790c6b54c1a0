/*
 * Creates a Unity point light from imported values: CreateGameObject clones the prefab under a
 * parent, converts the stored intensity, parses the color string with white as the fallback, picks
 * soft or no shadows, places the light at the stored position and logs the result. ReleaseObject
 * destroys the object and clears the field.
 */
using UnityEngine;

namespace Assets.Scripts.Core.StructData
{
    public struct PointLight
    {
        private static readonly GameObject prefab = Resources.Load<GameObject>("Prefabs/PointLight");

        public GameObject gameObject;
        public string name;
        public string article_name;
        public float intensity;
        public string color;
        public bool shadow_mode;
        public Vector3 position;

        public override string ToString()
        {
            return $"{name}:{article_name}({gameObject?.GetInstanceID()})";
        }

        public void ReleaseObject()
        {
            if (gameObject == null)
                return;

            UnityEngine.Object.Destroy(gameObject);
            gameObject = null;
        }

        public void CreateGameObject(SceneData sceneData, GameObject parentObject)
        {
            gameObject = GameObject.Instantiate(prefab);
            gameObject.name = name;
            gameObject.transform.parent = parentObject.transform;

            var light = gameObject.GetComponent<UnityEngine.Light>();

            light.intensity = ConvertIntensity(intensity);
            // TryParseHtmlString accepts forms such as "#RRGGBB" or color names; any string it
            // cannot parse yields white.
            light.color = ColorUtility.TryParseHtmlString(color, out var c) ? c : Color.white;

            light.shadows = shadow_mode ? LightShadows.Soft : LightShadows.None;
            // Set after parenting, so this is the world position whatever the parent's transform
            // is.
            light.transform.position = position;

            DebugWindow.Logging.Debug("<<< Point Light Information >>>");
            DebugWindow.Logging.Debug("name : " + gameObject.name);
            DebugWindow.Logging.Debug("article name : " + article_name);
            DebugWindow.Logging.Debug("intensity : " + light.intensity);
            DebugWindow.Logging.Debug("color : " + light.color.ToString());
            DebugWindow.Logging.Debug("shadow type : " + light.shadows.ToString());
            DebugWindow.Logging.Debug("position : " + light.transform.position.ToString());
        }

        private float ConvertIntensity(float original)
        {
            // Non-positive input maps to 0; otherwise the value is halved plus 0.3, e.g. 2 becomes
            // 1.3 and 0.4 becomes 0.5.
            return original <= 0 ? 0 : (original * 1f / 2f + 0.3f);
        }
    }
}
