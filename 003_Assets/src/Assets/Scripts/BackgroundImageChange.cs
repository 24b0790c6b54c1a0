/*
 * Loads an image file from disk into a sprite and shows it on this object's Image. It also hands
 * the ImageRestting singleton an initial scale derived from the image's aspect ratio compared with
 * the screen's. SpriteFromFile drives the chain: readPngFile reads the raw bytes, readByBinary
 * decodes them into a texture, SpriteFromTexture2D wraps it, and ImageInitialValueCalculate sets
 * the scale. When the first sprite arrives on an empty Image, photo-wall functions are unlocked
 * and the edit tool buttons are shown. Start must have run before SpriteFromFile, because it
 * caches the Image.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.PhotoWall;
using DebugWindow;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class BackgroundImageChange : SingletonMonoBehaviour<BackgroundImageChange>
    {
        private Image image;

        // Use this for initialization
        void Start()
        {
            image = GetComponent<Image>();
        }

        public byte[] readPngFile(string path)
        {
            byte[] readBinary;
            // FileMode.Open throws if the file does not exist, and nothing here catches it.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                BinaryReader bin = new BinaryReader(fileStream);
                // The whole stream length is read in a single call.
                readBinary = bin.ReadBytes((int)bin.BaseStream.Length);
                bin.Close();
                return readBinary;
            }
        }

        public Texture2D readByBinary(byte[] bytes)
        {
            // LoadImage resizes the texture to the decoded image, so the initial 1x1 size does not
            // carry over.
            Texture2D texture2D = new Texture2D(1, 1);
            texture2D.LoadImage(bytes);
            return texture2D;
        }

        public Sprite SpriteFromTexture2D(Texture2D texture)
        {
            Sprite sprite = null;
            if (texture)
            {
                // The rect covers the whole texture, and a pivot of Vector2.zero puts the pivot at
                // the bottom-left corner.
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
            return sprite;
        }

        public void SpriteFromFile(string path)
        {
            Sprite sprite = null;
            byte[] bytes = readPngFile(path);
            Texture2D texture = readByBinary(bytes);
            if (texture)
            {
                sprite = SpriteFromTexture2D(texture);
                ImageInitialValueCalculate(texture.width, texture.height);
            }
            texture = null;


            // This is checked before ImageChange assigns the new sprite, so the unlock runs only
            // when the first image goes into an empty Image.
            if (image.sprite == null && sprite != null)
            {
                SingletonMonoBehaviour<PhotoWallOperation>.Instance.Unlock(FuncKey.NoPhoto);
                SingletonMonoBehaviour<PhotoWallOperation>.Instance.StatusChange(true);
                SingletonMonoBehaviour<PhotoWallOperation>.Instance.EditToolButtonsSetActive(true);
            }

            if (sprite != null)
            {
                // Any successful load switches the PhotoEditButton off.
                SingletonMonoBehaviour<PhotoEditButton>.Instance.SwitchOnOff(false);
            }
            ImageChange(sprite);
        }

        private void ImageChange(Sprite sprite)
        {
            if (sprite != null)
            {
                image.sprite = sprite;
            }
        }

        public void ImageInitialValueCalculate(float texWidth, float texHeight)
        {
            // Image aspect (height over width) times screen aspect (width over height). Example: a
            // 1000x500 texture on a 1920x1080 screen gives 0.5 * 1.778 = 0.889.
            float imageHeightRateRatio = ((texHeight / texWidth) * ((float)Screen.width / (float)Screen.height));

            // Either branch passes a value of at least 1. In the 0.889 example the else branch
            // sends 1 / 0.889 = 1.125.
            if (imageHeightRateRatio > 1)
            {
                SingletonMonoBehaviour<ImageRestting>.Instance.InitialValueSet(imageHeightRateRatio);
            }
            else
            {
                SingletonMonoBehaviour<ImageRestting>.Instance.InitialValueSet(1 / imageHeightRateRatio);
            }
        }
    }
}
