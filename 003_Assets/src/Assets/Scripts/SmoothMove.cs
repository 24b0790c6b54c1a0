/*
 * Moves the camera exposed by AoriHoseiMode from its current pose to a target position, rotation
 * and field of view over a set time, or sets that pose at once. Each public StartMove overload
 * builds a StraightMoveExecutor and passes it to the private StartMove. That method ends any
 * running move, has the executor record the start pose, and enables the component. While enabled,
 * Update asks the executor for the next pose each frame until it reports completion, and then
 * EndMove clears it and disables the component. Effects can be locked for the length of a move,
 * and OnChangeMode fires on each start and end.
 */
using System;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts
{
    public class SmoothMove : MonoBehaviour
    {
        /// <summary>
        /// 現在のカメラ位置
        /// </summary>
        private Vector3 CameraPosition => AoriHoseiMode.GetCameraPosition();

        /// <summary>
        /// 現在のカメラ向き
        /// </summary>
        private Quaternion CameraRotation => AoriHoseiMode.GetCameraRotation();

        /// <summary>
        /// 現在のカメラ画角
        /// </summary>
        private float CameraFieldOfView => AoriHoseiMode.GetCameraFieldOfView();

        /// <summary>
        /// 自動移動の完了処理
        /// </summary>
        public delegate void OnMoveCompleted();

        /// <summary>
        /// Passing false keeps EndMove quiet, so replacing a running move raises OnChangeMode once,
        /// from the end of this method, instead of twice.
        /// </summary>
        private void StartMove(IMoveExecutor moveExecutor)
        {
            EndMove(false);
            this.moveExecutor = moveExecutor;
            // The executor samples the camera pose here, so the move starts from wherever the
            // camera is at this call, not from where it was when the executor was built.
            moveExecutor.StartMove(this);
            enabled = true;

            LockEffectsOnMoving();

            OnChangeMode?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// モード変更イベント
        /// </summary>
        public event EventHandler OnChangeMode;

        private void EndMove(bool sendEvent = true)
        {
            if (moveExecutor == null) return;
            moveExecutor.EndMove(this);
            // Clearing the executor before disabling matters: setting enabled to false below
            // triggers OnDisable, which calls EndMove again and must stop at the null check.
            moveExecutor = null;
            // 見え方リセットを追加してみる
            ReflectionManager.Update();

            UnlockEffectsOnMoving();

            enabled = false;

            OnChangeMode?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateMove()
        {
            // The executor is held in a local because its completion callback may call StartMove,
            // which replaces moveExecutor. The equality check then skips EndMove, so the new move
            // keeps running.
            var executor = moveExecutor;
            var isEnd = executor?.UpdateMove(this) ?? true;
            if (isEnd && moveExecutor == executor)
            {
                EndMove();
            }
        }

        /// <summary>
        /// 動作中かどうか
        /// </summary>
        public bool IsActive()
        {
            return moveExecutor != null;
        }

        /// <summary>
        /// Disabling the component from outside stops a running move and raises OnChangeMode. When
        /// EndMove itself disables the component, this call does nothing because the executor is
        /// already null.
        /// </summary>
        private void OnDisable()
        {
            EndMove();
        }

        private void Update()
        {
            UpdateMove();
        }

        /// <summary>
        /// 移動中はエフェクトを抑制する
        /// </summary>
        private void LockEffectsOnMoving()
        {
            // Lock and unlock use the same FuncKey and the same flag, so a lock taken at the start
            // of a move is paired with an unlock at its end.
            if (Defines.EffectOffWhileMoving)
            {
                EffectManager.LockAmbientOcclusion(FuncKey.SmoothMove);
                SceneLightManager.Instance.Lock(FuncKey.SmoothMove);
            }
        }

        /// <summary>
        /// 移動後にエフェクトの抑制を解除する
        /// </summary>
        private void UnlockEffectsOnMoving()
        {
            if (Defines.EffectOffWhileMoving)
            {
                EffectManager.UnlockAmbientOcclusion(FuncKey.SmoothMove);
                SceneLightManager.Instance.Unlock(FuncKey.SmoothMove, false);
            }
        }

        /// <summary>
        /// 移動目標位置への移動時間
        /// </summary>
        [SerializeField]
        private float time = 1f;

        /// <summary>
        /// Maps progress from 0 to 1 to the position blend factor. Vector3.Lerp clamps that factor
        /// to 0..1, so a curve that overshoots holds at the end point. The rotation and
        /// field-of-view curves below are clamped the same way by Quaternion.Lerp and Mathf.Lerp.
        /// </summary>
        [SerializeField]
        private AnimationCurve positionCurve;

        [SerializeField]
        private AnimationCurve rotationCurve;

        [SerializeField]
        private AnimationCurve fieldOfViewCurve;

        private IMoveExecutor moveExecutor;

        /// <summary>
        /// StartMove runs once when a move begins and UpdateMove runs once per frame, returning
        /// true when finished. EndMove runs once when the move stops, whether it finished or was
        /// replaced.
        /// </summary>
        interface IMoveExecutor
        {
            void StartMove(SmoothMove parent);
            void EndMove(SmoothMove parent);
            bool UpdateMove(SmoothMove parent);
        }

        class StraightMoveExecutor : IMoveExecutor
        {
            private Vector3 _EndPosition;
            private Quaternion _EndRotation;
            private float _EndFieldOfView;
            private float _MoveTime;
            private OnMoveCompleted _OnMoveCompleted;

            private float _StartTime;
            private Vector3 _StartPosition;
            private Quaternion _StartRotation;
            private float _StartFieldOfView;

            public StraightMoveExecutor(Vector3 endPosition, Quaternion endRotation, float endFieldOfView, float moveTime, OnMoveCompleted onMoveCompleted = null)
            {
                _EndPosition = endPosition;
                _EndRotation = endRotation;
                _EndFieldOfView = endFieldOfView;
                _MoveTime = moveTime;
                _OnMoveCompleted = onMoveCompleted;
            }

            public void StartMove(SmoothMove parent)
            {
                _StartTime = Time.timeSinceLevelLoad;
                _StartPosition = parent.CameraPosition;
                _StartRotation = parent.CameraRotation;
                _StartFieldOfView = parent.CameraFieldOfView;
            }

            public void EndMove(SmoothMove parent)
            {

            }

            public bool UpdateMove(SmoothMove parent)
            {
                // A zero or negative duration snaps to the end pose on the first update and avoids
                // a division by zero.
                if (_MoveTime <= 0f)
                {
                    return CompleteMove(parent);
                }

                // Example: a 1 second move started at 10.0 s gives rate 0.25 at 10.25 s, and each
                // curve turns 0.25 into its own blend factor.
                var rate = (Time.timeSinceLevelLoad - _StartTime) / _MoveTime;
                // Once rate reaches 1, the exact end pose is written instead of an interpolated
                // one, so the camera lands precisely on the target.
                if (rate >= 1f)
                {
                    return CompleteMove(parent);
                }

                var position = Vector3.Lerp(_StartPosition, _EndPosition, parent.positionCurve.Evaluate(rate));
                var rotation = Quaternion.Lerp(_StartRotation, _EndRotation, parent.rotationCurve.Evaluate(rate));
                var fieldOfView = Mathf.Lerp(_StartFieldOfView, _EndFieldOfView, parent.fieldOfViewCurve.Evaluate(rate));

                parent.DirectMove(position, rotation, fieldOfView);

                return false;
            }

            private bool CompleteMove(SmoothMove parent)
            {
                parent.DirectMove(_EndPosition, _EndRotation, _EndFieldOfView);

                _OnMoveCompleted?.Invoke();
                return true;
            }
        }

        /// <summary>
        /// 直接移動する
        /// </summary>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="fieldOfView"></param>
        public void DirectMove(Vector3 position, Quaternion rotation, float fieldOfView)
        {
            // Sets the pose at once without stopping a running move, which overwrites it on its
            // next update.
            AoriHoseiMode.SetCameraTransform(position, rotation, fieldOfView);
        }

        /// <summary>
        /// 直接移動する
        /// </summary>
        /// <param name="position"></param>
        /// <param name="to"></param>
        public void DirectMove(Vector3 position, Vector3 to, float fieldOfView)
        {
            var rotation = Quaternion.LookRotation(to - position);
            DirectMove(position, rotation, fieldOfView);
        }

        /// <summary>
        /// 目標位置に移動する
        /// </summary>
        /// <param name="endPosition">目標位置</param>
        /// <param name="endRotation">目標向き</param>
        /// <param name="endFieldOfView">目標画角</param>
        /// <param name="callback">移動後の完了処理</param>
        public void StartMove(Vector3 endPosition, Quaternion endRotation, float endFieldOfView,
            OnMoveCompleted callback)
        {
            // The duration is read from the serialized time field at this call, so changing that
            // field affects only moves started afterwards.
            StartMove(new StraightMoveExecutor(endPosition, endRotation, endFieldOfView, time, callback));
        }

        /// <summary>
        /// 現在のカメラ画角で目標位置に移動する
        /// </summary>
        /// <param name="endPosition">目標位置</param>
        /// <param name="endRotation">目標向き</param>
        /// <param name="callback">移動後の完了処理</param>
        public void StartMove(Vector3 endPosition, Quaternion endRotation, OnMoveCompleted callback)
        {
            // The current field of view becomes the target, so only position and rotation change.
            StartMove(endPosition, endRotation, CameraFieldOfView, callback);
        }

        /// <summary>
        /// 位置を直視できるように移動する
        /// </summary>
        /// <param name="endPosition">目標位置</param>
        /// <param name="endTo">注視点</param>
        /// <param name="callback">移動後の完了処理</param>
        public void StartMove(Vector3 endPosition, Vector3 endTo, OnMoveCompleted callback)
        {
            var rotation = Quaternion.LookRotation(endTo - endPosition);
            StartMove(endPosition, rotation, CameraFieldOfView, callback);
        }

        /// <summary>
        /// 位置を直視できるように移動する
        /// </summary>
        /// <param name="endPosition">目標位置</param>
        /// <param name="endTo">注視点</param>
        /// <param name="endFieldOfView">目標画角</param>
        /// <param name="callback">移動後の完了処理</param>
        public void StartMove(Vector3 endPosition, Vector3 endTo, float endFieldOfView, OnMoveCompleted callback)
        {
            var rotation = Quaternion.LookRotation(endTo - endPosition);
            StartMove(endPosition, rotation, endFieldOfView, callback);
        }
    }
}
