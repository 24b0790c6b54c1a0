/*
 * Switches every scene part and billboard between semi-transparent materials and their normal
 * ones, but only while the photo wall is loaded and switched on. Entering the mode reserves each
 * part's current material before replacing it. Leaving the mode resets parts and billboards from
 * the scene data and then restores the reserved part materials.
 */
using System;
using Assets.Scripts.PhotoWall;
using Assets.Scripts.Core.StructData;
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts
{
    /// <summary>
    /// 透過モードに対応したクラス
    /// </summary>
    public class TranslucentHouse
    {
        /// <summary>
        /// 透過モードのON/OFFを切り替える
        /// </summary>
        /// <param name="flag"></param>
        public void SetTranslucentModeOn(bool flag)
        {
            if (flag) SetTranslucentMode();
            else SetNormalMode();
        }

        /// <summary>
        /// 透過モードを設定
        /// 任意パートを透過
        /// ベースパートを半透過
        /// </summary>
        private void SetTranslucentMode()
        {
            //フォトウォールがロードされていない、または表示ボタンがOFFだったら処理終了
            if (!PhotoWallOperation.Instance.PhotoLoadCheck()) return;
            // Both directions share this guard, so while the photo wall is hidden or not loaded, a
            // call changes nothing.
            if (!PhotoWallOperation.Instance.isOn) return;

            //マテリアル準備
            var transMat = UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/Custom_SemiTransparent"));
            // Fresh copies of both materials are made on each call. One copy is shared by all
            // parts and the other by all billboards.
            var billTransMat = UnityEngine.Object.Instantiate(Resources.Load<Material>("Materials/Billboard_SemiTransparent"));

            //パーツ取得
            SceneData sceneData = Main.Instance.SceneData;
            var parts = sceneData.parts;
            var billboards = sceneData.billboards;

            //パーツを透過
            for (int i = 0; i < parts.Count; i++)
            {
                // Reserving first gives RestoreMaterial in normal mode the part's previous
                // material to return to.
                parts.items[i].ReserveMaterial();
                parts.items[i].ChangeMaterial(transMat);
            }

            //ビルボードを透過
            for (int i = 0; i < billboards.Count; i++)
            {
                billboards.items[i].ChangeMaterial(billTransMat);
            }
        }

        /// <summary>
        /// ノーマルモードを設定
        /// すべてのパートを元のマテリアルに戻す
        /// </summary>
        private void SetNormalMode()
        {
            //フォトウォールがロードされていない、または表示ボタンがOFFだったら処理終了
            if (!PhotoWallOperation.Instance.PhotoLoadCheck()) return;
            if (!PhotoWallOperation.Instance.isOn) return;

            SceneData sceneData = Main.Instance.SceneData;
            var parts = sceneData.parts;
            var billboards = sceneData.billboards;

            //パーツのマテリアルを元に戻す
            for (int i = 0; i < parts.Count; i++)
            {
                parts.items[i].ResetMaterial(sceneData);
                parts.items[i].ResetUVs();
                parts.items[i].RestoreMaterial();
            }

            //ビルボードのマテリアルを元に戻す
            for (int i = 0; i < billboards.Count; i++)
            {
                billboards.items[i].ResetMaterial(sceneData);
                billboards.items[i].SetMaterialAlpha(1.0f);
            }
        }
    }
}
