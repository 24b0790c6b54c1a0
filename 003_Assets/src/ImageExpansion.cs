/*
 * Zooms the object by adding to its local scale in proportion to an input value, clamped between
 * 1% and 300% of a base scale taken at Start or set by DefaultScaleSet.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;

public class ImageExpansion : SingletonMonoBehaviour<ImageExpansion>
{
    public float Alpha = 1;
    [SerializeField] private float ExpandVal = 0.001f;

    //表示初期値
    private Vector3 defaultScale;

    private void Start()
    {
        defaultScale = transform.localScale;
    }

    //表示初期値
    public void DefaultScaleSet(float alpha)
    {
        Alpha = alpha;
        transform.localScale = new Vector3(alpha, alpha, 1);
        defaultScale = transform.localScale;
    }

    public void ImageExpand(float val)
    {
        // Example: base scale 1, val 100, ExpandVal 0.001 gives a step of 0.1; a negative val
        // shrinks.
        var sx = defaultScale.x * val * ExpandVal;
        var sy = defaultScale.y * val * ExpandVal;
        // Only the x axis is tested against the limits; when a limit is hit, both axes snap to it
        // so the aspect ratio stays that of the base scale.
        if (transform.localScale.x + sx < defaultScale.x * 0.01f)
        {
            transform.localScale = new Vector3(defaultScale.x * 0.01f, defaultScale.y * 0.01f, 1);
        }
        else if (transform.localScale.x + sx > defaultScale.x * 3f)
        {
            transform.localScale = new Vector3(defaultScale.x * 3f, defaultScale.y * 3f, 1);
        }
        else
        {
            transform.localScale += new Vector3(sx, sy, 0);
        }
    }
}
