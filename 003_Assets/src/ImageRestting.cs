/*
 * Records the object's position, scale and rotation at Start and restores them in ImageReset.
 * InitialValueSet replaces the stored scale with a uniform one, applies it, and passes the same
 * value to the ImageExpansion singleton so its zoom limits use the new base.
 */
using UnityEngine;
using Assets.Scripts.Core.Utils;

public class ImageRestting : SingletonMonoBehaviour<ImageRestting>
{
    //初期開始位置
    Vector3 FirstImagePosition;

    //表示初期値
    Vector3 FirstImageScale;

    //表示回転
    Vector3 FirstImageRote;

    void Start()
    {
        FirstImagePosition = transform.position;
        FirstImageScale = transform.localScale;
        FirstImageRote = transform.eulerAngles;
    }

    //表示初期値
    public void InitialValueSet(float alpha)
    {
        FirstImageScale = new Vector3(alpha, alpha, 1);
        ImageReset();
        ImageExpansion.Instance.DefaultScaleSet(alpha);
    }

    //初期位置に戻す
    public void ImageReset()
    {
        transform.position = FirstImagePosition;
        transform.localScale = FirstImageScale;
        transform.rotation = Quaternion.Euler(FirstImageRote);//回転
    }
}
