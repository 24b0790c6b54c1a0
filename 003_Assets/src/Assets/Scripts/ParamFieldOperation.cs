/*
 * Every frame, writes the photo-wall image's local x and y position and z rotation as text, each
 * rounded to one decimal place. It also writes the scale, divided by ImageExpansion's Alpha and
 * shown as a percentage with one decimal.
 */
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class ParamFieldOperation : MonoBehaviour
    {
        [SerializeField]
        private Image PhotoWallImage;
        [SerializeField]
        private Text PhotoWallPXparam;
        [SerializeField]
        private Text PhotoWallPYparam;
        [SerializeField]
        private Text PhotoWallRparam;
        [SerializeField]
        private Text PhotoWallSparam;

        private void Update()
        {
            const float positionFactor = 10.0f;
            const float rotationFactor = 10.0f;
            const float scaleFactor = 1000.0f;

            var alpha = SingletonMonoBehaviour<ImageExpansion>.Instance.Alpha;
            var x = Mathf.Round(PhotoWallImage.transform.localPosition.x * positionFactor) / positionFactor;
            var y = Mathf.Round(PhotoWallImage.transform.localPosition.y * positionFactor) / positionFactor;
            var r = Mathf.Round(PhotoWallImage.transform.localEulerAngles.z * rotationFactor) / rotationFactor;
            // Example: localScale.x 1.5 with Alpha 1.2 gives 1.25, times 1000 is 1250, and
            // dividing by 10 shows 125.
            var s = Mathf.Round(PhotoWallImage.transform.localScale.x / alpha * scaleFactor) / (scaleFactor / 100.0f);

            // An angle such as 359.96 rounds to 360 and is shown as 0.
            if (r > 359.9f)
            {
                r = 0;
            }

            PhotoWallPXparam.text = x.ToString();
            PhotoWallPYparam.text = y.ToString();
            PhotoWallRparam.text = r.ToString();
            PhotoWallSparam.text = s.ToString();
        }
    }
}
