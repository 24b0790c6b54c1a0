/*
 * Captures the screen about one second after every treasure has been found and stores it as
 * TreasureHuntCommonData.ScreenShotImage.
 */
using System;
using UniRx;
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.TreasureHunt
{
    // ゲームクリア時に全箱発見時点でのスクリーンショットを取る
    public sealed class TreasureHuntSearchScreenShot : MonoBehaviour
    {
        private void Awake()
        {
            TreasureHuntSearch.SubPhaseChanged += OnSubPhaseChanged;
        }

        private void OnDestroy()
        {
            TreasureHuntSearch.SubPhaseChanged -= OnSubPhaseChanged;
        }

        private void OnSubPhaseChanged(object sender, TreasureHuntSearchPhase e)
        {
            if(e == TreasureHuntSearchPhase.FoundAll)
            {
                // Waiting for the end of the frame after the one-second timer means ReadPixels
                // copies a fully rendered frame. AddTo(this) cancels the capture if this object is
                // destroyed first.
                Observable.Timer(TimeSpan.FromSeconds(1))
                    .DelayFrame(0, FrameCountType.EndOfFrame)
                    .Subscribe(_ =>
                    {
                        CreateNewScreenShot();
                    })
                    .AddTo(this)
                    ;
            }
        }

        private void CreateNewScreenShot()
        {
            // A new screen-sized ARGB32 texture without mipmaps is made for each capture, and
            // Apply uploads the copied pixels.
            Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            texture.Apply();

            TreasureHuntCommonData.Instance.ScreenShotImage = texture;
        }

    }
}
