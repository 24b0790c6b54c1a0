/*
 * Adds a BoxCollider sized to this UI rect once the size has settled.
 */
using System;
using UnityEngine;
using UniRx;

namespace  Assets.Scripts.VRMode
{
    /// <summary>
    /// UI向けのCollider。
    /// 生成したUIにアタッチし、コンポーネントを有効にすると
    /// 生成したUIのサイズに合わせたColliderが生成される
    /// </summary>
    public class VRUIColliderFitter : MonoBehaviour
    {
        /// <summary>幅のパディング</summary>
        [SerializeField] private Vector2 padding;
        /// <summary>厚み</summary>
        [SerializeField] private float thickness = 0.001f;

        void Start()
        {
            // Pairs each frame's rect size with the previous one and, on the first frame where
            // both match, adds the collider with padding and the set thickness. AddTo ends the
            // stream with this object. Because the seed is zero, a rect that is still zero on the
            // first frame matches at once.
            Observable.EveryUpdate()
                .Select(_ => ((RectTransform)transform).rect.size)
                .Scan(
                    (old: Vector2.zero, now: Vector2.zero),
                    (acc, size) => (acc.now, size))
                .Where(i => i.old == i.now)
                    .Take(1)
                .Subscribe(i =>
                {
                    gameObject.AddComponent<BoxCollider>().size = new Vector3(
                        i.now.x + padding.x,
                        i.now.y + padding.y,
                        thickness);
                })
                .AddTo(this);
        }       
    }
}
