/*
 * Moves a target object along its own forward, right and up axes from the Horizontal, Vertical and
 * UpDown input axes on every physics step. Speed scales with _MovePerSec, and nothing moves when
 * there is no target or no input.
 */
using System;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.OptionalController
{
    /// <summary>
    /// 移動をキーボード入力で実現します
    /// </summary>
    public sealed class KeyboardInputMove : MonoBehaviour
    {
        /// <summary>
        /// 移動対象のオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject _TargetObject;
        /// <summary>
        /// 秒間移動量
        /// </summary>
        [SerializeField]
        private float _MovePerSec;
        /// <summary>
        /// 設定したキーとインターフェースを連動します
        /// </summary>
        private void Start()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the speed does not
            // depend on the frame rate.
            Observable.EveryFixedUpdate()
                .Subscribe(_ => TargetMove())
                .AddTo(this);
        }

        /// <summary>
        /// オブジェクトを移動します
        /// </summary>
        private void TargetMove()
        {
            if (_TargetObject == null) return;
            // 各方向へ移動する量を取得
            var moveX = Input.GetAxis("Horizontal");
            var moveY = Input.GetAxis("Vertical");
            // UpDown is not a default axis, so GetAxis throws unless the Input Manager defines it.
            // For example, _MovePerSec 2, a step of 0.02 s and full Vertical input move the target
            // 0.04 units forward per step.
            var moveZ = Input.GetAxis("UpDown");
            // すべての移動量が無いときは、移動しない
            if (moveX == 0 && moveY == 0 && moveZ == 0) return;
            // 移動対象のオブジェクトのトランスフォームを取得
            var trans = _TargetObject.transform;
            // 各方向に移動する量を求める
            var move =
                trans.forward * moveY +
                trans.right * moveX +
                trans.up * moveZ;
            //移動
            trans.position += move * (_MovePerSec * Time.deltaTime);
        }
    }
}
