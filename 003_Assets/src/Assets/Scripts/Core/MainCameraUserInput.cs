/*
 * Turns taps, drags, pinches and mouse input on the main view into object info popups and main
 * camera motion. A tap looks the sender up in the scene data and shows billboard or part details,
 * or picks a colour target while ColorChange is on. OnTransformStarted decides once per gesture
 * whether the camera is inside (turn in place) or outside (orbit the house centre), locks effects
 * and switches TranslucentHouse on. OnTransformed then routes each frame's deltas to the rotate,
 * pan or dolly helpers. OnTransformCompleted refreshes the reflection probe and undoes the lock
 * and translucency, so the three must run as a set.
 */
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using TouchScript.Pointers;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.OptionalController;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// メインカメラ入力の処理実装
    /// </summary>
    internal class MainCameraUserInput : IUserInputTarget
    {
        /// <summary>
        /// 表示切替処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="info"></param>
        public void OnTapped(GameObject sender, TapGesture info)
        {
            // Each lookup below fills one of these structs by ref and reports whether sender was
            // found; a struct stays at its default when it was not.
            StructData.Component component_data = new StructData.Component();
            Part part_data = new Part();
            Billboard billboard_data = new Billboard();

            string mesh_code = string.Empty;
            bool is_component = false;
            bool is_part = false;
            bool is_billboard = false;
            bool is_mesh_code = false;

            // Without scene data every flag stays false, so a tap shows nothing and changes no
            // colour.
            if (Main.Instance.SceneData != null)
            {
                // All four lookups run on every tap; a billboard hit takes precedence over a part
                // hit, and the part branch also needs a matching component.
                is_component = Main.Instance.SceneData.GetComponentDataFromGameObject(ref component_data, sender);
                is_part = Main.Instance.SceneData.GetPartDataFromGameObject(ref part_data, sender);
                is_billboard = Main.Instance.SceneData.GetBillboardDataFromGameObject(ref billboard_data, sender);
                // The mesh code is not tied to the billboard/part choice and is used only by the
                // colour change step at the end.
                is_mesh_code = Main.Instance.SceneData.GetMeshCodeFromGameObject(ref mesh_code, sender);
            }

            //Billboard
            if (is_billboard == true)
            {
                Dictionary<string, string> dict = new Dictionary<string, string>
                {
                    {"billboard name",billboard_data.name },
                    {"texture", billboard_data.texture_url}
                };
                DebugWindow.Logging.ShowInfo("オブジェクト情報", dict);

            }
            //Part
            else if (is_component && is_part)
            {
                // A part whose base_material equals Part.BaseMaterialNone shows an empty entry;
                // any other id is shown with its MaterialTable description as "id (description)".
                string baseMaterialText = part_data.base_material == Part.BaseMaterialNone
                    ? ""
                    : string.Format("{0} ({1})", part_data.base_material, BaseMaterial.MaterialTable.FindBaseMaterialDescription(part_data.base_material));
                Dictionary<string, string> dict = new Dictionary<string, string>
                {
                    {"component",component_data.name },
                    {"part",part_data.name },
                    {"texture",part_data.texture_url },
                    {"base material id", baseMaterialText },
                    {"buzai type",part_data.BuzaiType.ToString() },
                    {"codes",GetCodesString(ref part_data) }
                };

                DebugWindow.Logging.ShowInfo("オブジェクト情報", dict);

                //カラー表示切替時はTapが無効
                if (SingletonMonoBehaviour<ColorArrangement.ColorChange>.Instance.IsOn == false)
                {
                    // While ColorChange is on, tapping a part only shows its info and the part's
                    // own tap handling is skipped.
                    part_data.OnTapped();
                }


            }
            //カラー配色検討
            if (SingletonMonoBehaviour<ColorArrangement.ColorChange>.Instance.IsOn == true && is_mesh_code == true)
            {
                // This runs even after a billboard hit, as long as ColorChange is on and the
                // sender has a mesh code.
                SingletonMonoBehaviour<ColorArrangement.ColorChange>.Instance.SetChangeColorByCode(mesh_code);
            }
        }

        /// <summary>
        /// Set once in OnTransformStarted and kept for the whole gesture, so crossing between
        /// inside and outside mid-drag does not change the rotation style.
        /// </summary>
        private bool isInsideMode = false;
        /// <summary>
        /// Cleared while the middle mouse button is held (OnMouseThridButtonPressed/Up), so a
        /// single-pointer drag pans instead of rotating.
        /// </summary>
        private bool isRotate = true;

        /// <summary>
        /// エフェクトロックの実行
        /// </summary>
        private void LockEffectsOnMoving()
        {
            // Lock and unlock both use FuncKey.CameraMove, so the unlock in OnTransformCompleted
            // releases the lock taken here at gesture start.
            if (Defines.EffectOffWhileMoving)
            {
                // AO ロック
                EffectManager.LockAmbientOcclusion(FuncKey.CameraMove);
                // スカイボックス ロック
                SceneLightManager.Instance.Lock(FuncKey.CameraMove);
            }
        }

        /// <summary>
        /// エフェクトロック解除
        /// </summary>
        private void UnlockEffectsOnMoving()
        {
            if (Defines.EffectOffWhileMoving)
            {
                // AO ロック解除
                EffectManager.UnlockAmbientOcclusion(FuncKey.CameraMove);
                // スカイボックス ロック解除
                SceneLightManager.Instance.Unlock(FuncKey.CameraMove);
            }
        }

        /// <summary>
        /// Rotation speeds are degrees per inch of drag, because callers divide pixel deltas by
        /// Screen.dpi; a 96 px drag on a 96 dpi screen is one inch, turning 35 degrees outside or
        /// 20 inside.
        /// </summary>
        static readonly float AnglePerSwipeOutward = 35;
        static readonly float AnglePerSwipeInside = 20;
        /// <summary>
        /// Pitch bound in degrees, applied as ±80 by both the inside and the outside rotation.
        /// </summary>
        static readonly float AngleXLimit = 80;
        /// <summary>
        /// Movement speeds are world units per inch; OnMouseWheel converts MovePerWheel so that one
        /// wheel unit moves the camera 5 units.
        /// </summary>
        static readonly float MovePerPinch = 3;
        static readonly float MovePerWheel = 5;
        static readonly float MovePerDoubleSwipe = 2.5f;

        public void OnSet()
        {
        }

        public void OnUnSet()
        {
        }

        /// <summary>
        /// TransformGesture開始。
        /// 内見か外観か判定する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="info"></param>
        public void OnTransformStarted(GameObject sender, ScreenTransformGesture info)
        {
            // 位置が未登録、または、座標が室内のとき、true
            // NOTE: 外部ワールドの一部を室内と判定してしまう。比較的外壁に近い外部ワールドの室内への簡素な移動を
            //       違和感なく行えるようにするため、この仕様で良しとする
            isInsideMode = !CurrentSelfPosition.IsRegistered() || CurrentSelfPosition.IsInside(Camera.main.transform.position);
            // The effect lock and translucency set here are undone in OnTransformCompleted, so the
            // two handlers must stay paired.
            LockEffectsOnMoving();
            TranslucentHouse house = new TranslucentHouse();
            house.SetTranslucentModeOn(true);
        }
        /// <summary>
        /// Gesture実行中。SlideによるCamera移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="info"></param>
        public void OnTransformed(GameObject sender, ScreenTransformGesture info)
        {
            // While the gyro is enabled it owns the camera, so gesture deltas are dropped
            // entirely.
            if (SingletonMonoBehaviour<GyroSencor>.Instance.isEnable == true)
            {
                return;
            }
            Transform trans = Camera.main.transform;
            // Mouse buttons are checked before the pointer count: a right drag always turns in
            // place with negated deltas, whatever isInsideMode says, and a middle drag pans.
            if(Input.GetMouseButton(1) == true)
            {
                //内見の左右回転
                InsideRotate(trans, -info.DeltaPosition.x, -info.DeltaPosition.y);
            }
            else if(Input.GetMouseButton(2) == true)
            {
                //平行移動
                ParallelMove(trans, info.DeltaPosition.x, info.DeltaPosition.y);
            }
            //シングルタッチ
            else if (info.NumPointers == 1)
            {
                //回転
                if (isRotate)
                {
                    // Rotation needs a mask of exactly Translation; each delta is multiplied by
                    // its own absolute value, keeping its sign, so 3 px becomes 9 and -3 becomes
                    // -9 before the dpi scaling.
                    if (info.TransformMask == TransformGesture.TransformType.Translation)
                    {
                        //回転時はslideが早いため、入力値に2乗して加速させる
                        Rotate(trans, info.DeltaPosition.x * Mathf.Abs(info.DeltaPosition.x), info.DeltaPosition.y * Mathf.Abs(info.DeltaPosition.y), isInsideMode);
                    }
                }
                //視点移動
                else
                {
                    // With isRotate cleared by the middle button, the same single-pointer drag
                    // pans.
                    ParallelMove(trans, info.DeltaPosition.x, info.DeltaPosition.y);
                }
                
            }
            //ダブルスワイプによる平行移動とピンチイン・ピンチアウトによる拡縮を同時に行わないための処理
            else
            {
                // This branch reads two active pointers, so it relies on at least two being
                // present whenever NumPointers is not one.
                Pointer pointer1 = info.ActivePointers[0];
                Pointer pointer2 = info.ActivePointers[1];

                Vector2 deltaPos1 = pointer1.Position - pointer1.PreviousPosition;
                Vector2 deltaPos2 = pointer2.Position - pointer2.PreviousPosition;

                // The per-pointer deltas decide between a two-finger pan and a pinch, so one
                // gesture frame never does both.
                if (new IsDoubleSwipe().IsDoubleSwipeCheck(deltaPos1, deltaPos2))
                {
                    //ダブルスワイプの場合
                    if (info.TransformMask.HasFlag(TransformGesture.TransformType.Translation))
                    {
                        // The pan uses the mean of both pointer deltas; (4,0) and (6,2) give
                        // (5,1).
                        Vector2 temp = (deltaPos1 + deltaPos2) * 0.5f;
                        ParallelMove(trans, temp.x, temp.y);
                    }
                }
                else
                {
                    //ピンチインピンチアウトの場合
                    if (info.TransformMask.HasFlag(TransformGesture.TransformType.Scaling))
                    {
                        // Dolly distance is the change in finger spacing: spacing going from 200
                        // px to 248 px gives +48 and moves forward 48 / dpi * 3 units, and a
                        // shrinking spacing moves backward.
                        float afterLength = (pointer1.Position - pointer2.Position).magnitude;
                        float beforeLength = (pointer1.PreviousPosition - pointer2.PreviousPosition).magnitude;
                        BackAndForth(trans, 0, afterLength - beforeLength);
                    }
                }
            }
        }

        /// <summary>
        /// TransformGesture終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="info"></param>
        public void OnTransformCompleted(GameObject sender, ScreenTransformGesture info)
        {
            // The reflection probe is re-rendered once, when the gesture ends.
            ReflectionManager.Update();
            UnlockEffectsOnMoving();
            TranslucentHouse house = new TranslucentHouse();
            house.SetTranslucentModeOn(false);
        }

        /// <summary>
        /// MouseホイールによるCamera拡縮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="val"></param>
        public void OnMouseWheel(GameObject sender, float val)
        {
            // Multiplying by dpi / MovePerPinch cancels the scaling inside BackAndForth, so the
            // camera moves val * 5 world units along its forward axis; val 1 gives 5 units
            // forward, val -0.5 gives 2.5 units back.
            BackAndForth(Camera.main.transform, 0, val * MovePerWheel * Screen.dpi / MovePerPinch);
        }

        /// <summary>
        /// 回転
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        /// <param name="isInsideMode"></param>
        static void Rotate(Transform trans, float deltaX, float deltaY, bool isInsideMode)
        {
            // isInsideMode comes from the gesture start; inside turns the camera in place, outside
            // orbits the centre.
            if (isInsideMode)
            {
                InsideRotate(trans, deltaX, deltaY);
            }
            else
            {
                OutwardRotate(trans, deltaX, deltaY);
            }
        }

        /// <summary>
        /// 位置と角度を変えずに視点変更
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        static void InsideRotate(Transform trans, float deltaX, float deltaY)
        {
            // Yaw is always written straight to the euler angles; pitch goes to AoriHoseiMode when
            // Aori is enabled, and angles.x is then left unchanged here.
            bool isAori = AoriHoseiMode.IsAoriEnabled();

            Vector3 angles = trans.eulerAngles;
            angles.y -= deltaX / Screen.dpi * AnglePerSwipeInside;
            if (isAori)
            {
                // AoriHoseiMode receives the pitch delta with the opposite sign to the direct path
                // below, and true as its flag; OutwardRotateProc passes false.
                AoriHoseiMode.TransformWithAori(-(deltaY / Screen.dpi * AnglePerSwipeInside), true);
            }
            else
            {
                float x = angles.x + deltaY / Screen.dpi * AnglePerSwipeInside;

                // Unity reports eulerAngles.x in 0–360, so it passes through Deg360To180 before
                // the ±80 clamp; clamping a raw value near 350 would give 80.
                x = MathLib.Deg360To180(x);
                x = Mathf.Clamp(x, -AngleXLimit, AngleXLimit);
                angles.x = x;
            }
            trans.eulerAngles = angles;
        }

        /// <summary>
        /// 視点を現在位置に固定して回転させる
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        static void OutwardRotate(Transform trans, float deltaX, float deltaY)
        {
            // At 35 degrees per inch, dragging right yaws by a positive angle and dragging down
            // pitches by a negative one.
            float rotateY = deltaX / Screen.dpi * AnglePerSwipeOutward;
            float rotateX = -deltaY / Screen.dpi * AnglePerSwipeOutward;
            OutwardRotateProc(trans, rotateY, rotateX);
        }

        /// <summary>
        /// 外観視点の回転実装
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="rotateY"></param>
        /// <param name="rotateX"></param>
        static void OutwardRotateProc(Transform trans, float rotateY, float rotateX)
        {
            bool isAori = AoriHoseiMode.IsAoriEnabled();

            // The orbit centre is CurrentSelfPosition.CenterPos, or the world origin when it has
            // no value.
            Vector3 center = CurrentSelfPosition.CenterPos ?? Vector3.zero;
            Vector3 pos = Camera.main.transform.position;

            // The current pitch is needed only to bound rotateX; with Aori the view is kept level,
            // so pitch is taken from the camera's elevation around the centre instead of its euler
            // angle.
            float angleX;
            if (isAori)
            {
                // Camera elevation seen from the centre: level with it gives 90 - 90 = 0, and
                // straight above gives 90 - 0 = 90.
                angleX = 90 - Vector3.Angle(Vector3.up, (pos - center).normalized);
            }
            else
            {
                angleX = trans.eulerAngles.x;
            }

            float angleXConverted = MathLib.Deg360To180(angleX);
            // The delta is clamped so the pitch stays within ±80: at a current pitch of 70 the
            // allowed range is -150 to 10, so a request of 15 becomes 10.
            float minDelta = -AngleXLimit - angleXConverted;
            float maxDelta = AngleXLimit - angleXConverted;

            rotateX = Mathf.Clamp(rotateX, minDelta, maxDelta);
            // Yaw orbits about world up first; pitch then orbits about the camera's right axis as
            // it is after the yaw.
            trans.RotateAround(center, Vector3.up, rotateY);
            trans.RotateAround(center, trans.right, rotateX);

            if (isAori)
            {
                // With Aori, the resulting tilt goes to AoriHoseiMode and is then taken off the
                // camera by rotating back about its own position, keeping the orbit position but
                // levelling the view.
                float x = trans.localEulerAngles.x;
                AoriHoseiMode.TransformWithAori(x, false);
                trans.RotateAround(trans.position, trans.right, -x);
            }
        }

        /// <summary>
        /// 外観視点回転（主にマーカー用）
        /// </summary>
        /// <param name="rotateY"></param>
        /// <param name="rotateX"></param>
        public static void OutwardRotate(float rotateY, float rotateX)
        {
            // Angles are taken in degrees directly, without the dpi and speed scaling applied to
            // gesture input.
            OutwardRotateProc(Camera.main.transform, rotateY, rotateX);
        }

        /// <summary>
        /// 平行移動
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        static void ParallelMove(Transform trans, float deltaX, float deltaY)
        {
            // Deltas are negated so the content follows the finger; one inch of drag moves 2.5
            // units along the camera's right and up axes.
            trans.position = trans.position + trans.right * -deltaX / Screen.dpi * MovePerDoubleSwipe
                + trans.up * -deltaY / Screen.dpi * MovePerDoubleSwipe;
        }

        /// <summary>
        /// 拡縮
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        static void BackAndForth(Transform trans, float deltaX, float deltaY)
        {
            // Both callers shown pass 0 for deltaX; a positive deltaY moves toward the view
            // direction at 3 units per inch.
            trans.position = trans.position + trans.right * deltaX / Screen.dpi * MovePerPinch
                + trans.forward * deltaY / Screen.dpi * MovePerPinch;

        }

        /// <summary>
        /// 文字列を生成
        /// </summary>
        /// <param name="meshPart"></param>
        /// <returns></returns>
        string GetMeshPartString(ref MeshPart meshPart)
        {
            // Produces the bracketed name followed by one line each for positions, uvs, indices
            // and normals, each list joined with commas.
            return "[" + meshPart.name + "]"
                + "\n" + "positions=" + meshPart.positions.JoinString(",")
                + "\n" + "uvs=" + meshPart.uvs.JoinString(",")
                + "\n" + "indices=" + meshPart.indices.JoinString(",")
                + "\n" + "normals=" + meshPart.normals.JoinString(",")
                + "\n";
        }

        /// <summary>
        /// 文字列を生成する
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        private string GetCodesString(ref Part parts)
        {
            // Codes are concatenated with no separator in the order mesh, sphere, cylinder, for
            // example "[m1][s1]"; a part with no sub-parts gives an empty string.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (var mesh in parts.mesh_part)
            {
                sb.Append("[" + mesh.code + "]");
            }

            foreach (var sphere in parts.sphere_part)
            {
                sb.Append("[" + sphere.code + "]");
            }

            foreach (var cylinder in parts.cylinder_part)
            {
                sb.Append("[" + cylinder.code + "]");
            }

            return sb.ToString();
        }

        /// <summary>
        /// マウスホイールボタン押下時
        /// </summary>
        public void OnMouseThridButtonPressed()
        {
            isRotate = false;
        }

        /// <summary>
        /// マウスホイールボタン押下終了時
        /// </summary>
        public void OnMouseThridButtonUp()
        {
            isRotate = true;
        }
    }

}
