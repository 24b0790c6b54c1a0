/*
 * Button that asks the image picker to open, passing this object's hierarchy path and the name of
 * the method that should receive the result.
 */
using Assets.Scripts.Platform.Media;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.PhotoWall
{
    public class PhotoLoadButton : MonoBehaviour
    {
        [SerializeField] Image background;
        
        public void OnClick()
        {
            ImagePicker.ImagePickerOpen(HierarchyUtil.GetHierarchyPath(transform), "OnImageSelected");
        }

        private void OnImageSelected(string message)
        {
        }
    }
}
