/*
 * Routes mouse and touch input on the scene's image objects into view changes and object
 * inspection. Wheel and pinch input go to ImageExpansion, and drags go to ImageTranslation or
 * ImageRotation. Taps look the touched GameObject up in Main's SceneData, then show its data in
 * the debug window or, while ColorChange is on, recolor by mesh code. A drag runs
 * OnTransformStarted, then OnTransformed on each update, then OnTransformCompleted. The first and
 * last of these toggle the translucent house view, and editMode carries the kind of edit chosen
 * earlier in the same drag so that later updates don't switch to another kind.
 */
using Assets.Scripts.ColorArrangement;
using Assets.Scripts.Core;
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using Component = Assets.Scripts.Core.StructData.Component;

namespace Assets.Scripts.Core
{
    internal class ImageUserInput : IUserInputTarget
    {
        /// <summary>
        /// Kind of edit the current drag has settled on; it is reset to None only in
        /// OnTransformCompleted, so it persists across every OnTransformed call of one drag.
        /// </summary>
        private ImageUserInput.EditMode editMode;

        public void OnMouseThridButtonPressed()
        {
            // 何もしない
        }
        public void OnMouseThridButtonUp()
        {
            // 何もしない
        }
        public void OnMouseWheel(GameObject sender, float val)
        {
            var img_exp = SingletonMonoBehaviour<ImageExpansion>.Instance;
            // The wheel value is multiplied by 100 before use; for example, a wheel value of 0.1
            // expands by 10, the same amount as a pinch whose finger spacing grew by 10.
            img_exp.ImageExpand(val * 100f);
        }
        /// <summary>
        /// ユーザ－入力が切り替わった際に呼ばれる
        /// </summary>
        public void OnSet()
        {
            // 何もしない
        }
        /// <summary>
        /// クリックすると発生
        /// </summary>
        public void OnTapped(GameObject sender, TapGesture info)
        {
            Component com = new Component();
            Part part = new Part();
            Billboard bill = new Billboard();
            string code = string.Empty;

            // Each lookup fills its ref argument and reports success; all four stay false when
            // there is no SceneData, and the tap then does nothing.
            bool found_c = false, found_p = false, found_b = false, found_m = false;
            if (SingletonMonoBehaviour<Main>.Instance.SceneData != null)
            {
                found_c = SingletonMonoBehaviour<Main>.Instance.SceneData.GetComponentDataFromGameObject(ref com, sender);
                found_p = SingletonMonoBehaviour<Main>.Instance.SceneData.GetPartDataFromGameObject(ref part, sender);
                found_b = SingletonMonoBehaviour<Main>.Instance.SceneData.GetBillboardDataFromGameObject(ref bill, sender);
                found_m = SingletonMonoBehaviour<Main>.Instance.SceneData.GetMeshCodeFromGameObject(ref code, sender);
            }

            // A billboard hit takes precedence: component and part data are not shown for it, even
            // if they were found too.
            if (found_b)
            {
				var info_dic = new Dictionary<string, string>() {
					["billboard name"] = bill.name,
					["texture"] = bill.texture_url
				};
				DebugWindow.Logging.ShowInfo("オブジェクト情報", info_dic);
			}
			else if (found_c && found_p)
            {
                // Shows an empty string for a part with no base material, otherwise the id
                // followed by its table description in parentheses.
                string mat_str = part.base_material == Part.BaseMaterialNone ? "" : $"{part.base_material} ({BaseMaterial.MaterialTable.FindBaseMaterialDescription(part.base_material)})";
				var info_dic = new Dictionary<string, string>(){
					["component"] = com.name,
					["part"] = part.name,
					["texture"] = part.texture_url,
					["base material id"] = mat_str,
					["buzai type"] = part.BuzaiType.ToString(),
					["codes"] = GetCodesString(ref part)
				};
				DebugWindow.Logging.ShowInfo("オブジェクト情報", info_dic);
				// While color change mode is on, the tap is used for recoloring instead of being
				// passed to the part.
				if (!SingletonMonoBehaviour<ColorChange>.Instance.IsOn)
                    part.OnTapped();
            }

            // Runs independently of the branches above, so a billboard or part tap can also
            // recolor when a mesh code was found.
            if (SingletonMonoBehaviour<ColorChange>.Instance.IsOn && found_m)
            {
                SingletonMonoBehaviour<ColorChange>.Instance.SetChangeColorByCode(code);
            }
        }
        /// <summary>
        /// ドラッグ操作が終了したら発生
        /// </summary>
        public void OnTransformCompleted(GameObject sender, ScreenTransformGesture info)
        {
            // Clearing the mode here lets the next drag pick a new kind of edit.
            editMode = EditMode.None;
            var th = new TranslucentHouse();
            th.SetTranslucentModeOn(false);
        }
        /// <summary>
        /// ドラッグ&ダブルスワイプ入力があると発生する
        /// </summary>
        public void OnTransformed(GameObject sender, ScreenTransformGesture info)
        {
            // Movement of the first pointer since the last update, in screen coordinates.
            var pointer_a = info.ActivePointers[0];
            Vector2 delta_a = pointer_a.Position - pointer_a.PreviousPosition;
            // 一本指タッチのとき
            if (info.NumPointers == 1) {
                // With a mouse, the held button picks the action: left translates and right
                // rotates. Any other case, including a single touch, falls through to the
                // translation-only check below.
                if (Input.GetMouseButton(0)) {
                    SingletonMonoBehaviour<ImageTranslation>.Instance.ImageTranslate(delta_a);
                }
                else if (Input.GetMouseButton(1)) {
                    SingletonMonoBehaviour<ImageRotation>.Instance.ImageRotate(pointer_a.Position, info.DeltaPosition.x, info.DeltaPosition.y);
                }
                else if (info.TransformMask == TransformGesture.TransformType.Translation) {
                    // Skips the frame in which the left or middle mouse button is released.
                    // Rotation happens only when this drag has not already become a translate or
                    // expand, and the drag is then locked to rotation.
                    if(!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(2)) {
                        if (editMode == EditMode.None || editMode == EditMode.Rotate) {
                            SingletonMonoBehaviour<ImageRotation>.Instance.ImageRotate(pointer_a.Position, info.DeltaPosition.x, info.DeltaPosition.y);
                            editMode = EditMode.Rotate;
                        }
                    }
                }
            }
            else {
                // Only the first two active pointers are used; any further fingers are ignored.
                var pointer_b = info.ActivePointers[1];
                Vector2 delta_b = pointer_b.Position - pointer_b.PreviousPosition;

                bool is2_swipe = new IsDoubleSwipe().IsDoubleSwipeCheck(delta_a, delta_b);
                //2イチホウコウのドラッグ移動が、ごくわずかにヨコホウコウへ移動に補正されることがある。
                //そのため、無理矢理方向を固定する。

                // 2本指が同じ方向に動いているとき
                if (is2_swipe) {
                    // A same-direction swipe without the translation flag does nothing; it does
                    // not fall back to scaling.
                    if (info.TransformMask.HasFlag(TransformGesture.TransformType.Translation)) {
                        // 座標のスケールを微調整する。
                        Vector2 delta = (delta_a + delta_b) * 0.5f;
                        // Moves by the average of the two deltas, so (10,0) and (6,2) give (8,1).
                        SingletonMonoBehaviour<ImageTranslation>.Instance.ImageTranslate(delta);

                        editMode = EditMode.Translate;
                        return;
                    }
                }
                // 2本指が別方向に動いているとき
                else if(info.TransformMask.HasFlag(TransformGesture.TransformType.Scaling)) {
                    // Expansion is the change in distance between the two pointers since the
                    // previous update: fingers going from 100 to 120 apart expand by 20, and
                    // moving closer gives a negative value.
                    float len_a = (pointer_a.Position - pointer_b.Position).magnitude;
                    float len_b = (pointer_a.PreviousPosition - pointer_b.PreviousPosition).magnitude;
                    SingletonMonoBehaviour<ImageExpansion>.Instance.ImageExpand(len_a - len_b);
                    editMode = EditMode.Expand;
                }
            }
        }

        /// <summary>
        /// ユーザー入力を解除したときに呼ばれる
        /// </summary>
        public void OnUnSet()
        {
            // 何もしない
        }

        /// <summary>
        /// ドラッグ操作開始時発生
        /// </summary>
        public void OnTransformStarted(GameObject sender, ScreenTransformGesture info)
        {
            var th = new TranslucentHouse();
            th.SetTranslucentModeOn(true);
        }

        /// <summary>
        /// Joins the codes of every mesh, sphere and cylinder part, in that order, each in square
        /// brackets; codes A and B give "[A][B]", and a part with no sub-parts gives an empty
        /// string.
        /// </summary>
        private string GetCodesString(ref Part parts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var mpart in parts.mesh_part)
            {
                sb.Append("[" + mpart.code + "]");
            }
            foreach (var spart in parts.sphere_part)
            {
                sb.Append("[" + spart.code + "]");
            }
            foreach (var cpart in parts.cylinder_part)
            {
                sb.Append("[" + cpart.code + "]");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Values held in editMode; None means the current drag has not yet chosen an edit.
        /// </summary>
        private enum EditMode
        {
            None,
            Translate,
            Expand,
            Rotate
        }
    }
}
