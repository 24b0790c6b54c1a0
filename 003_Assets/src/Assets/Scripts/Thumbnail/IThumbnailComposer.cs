/*
 * Contract for making and switching thumbnails: ChangeToThumbnail takes JsonCamera.ViewType, a
 * different type from the nested ViewType enum declared here, and listeners hear
 * ThumbnailListChanged.
 */
using System;
using Assets.Scripts.Core.JsonData;

namespace Assets.Scripts.Thumbnail
{
    /// <summary>
    /// サムネイルの作成と切り替え
    /// </summary>
    public interface IThumbnailComposer
    {
        /// <summary>
        /// VR サムネイルの表示モード
        /// </summary>
        public enum Mode
        {
            Normal,
            ColorChange,
            SolarSimulation,
        }

        /// <summary>
        /// VR サムネイルの表示内容
        /// </summary>
        public enum ViewType
        {
            ユーザー,
            内観,
            外観,
            太陽光,
            カラーチェンジ,
        }

        event EventHandler<ThumbnailListChangedEventArgs> ThumbnailListChanged;

        void ChangeToThumbnail(JsonCamera.ViewType viewType);
    }
}
