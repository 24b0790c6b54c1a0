/*
 * Click handler that asks the Main singleton to quit, passing true.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts
{
    public class QuitButton : MonoBehaviour
    {
        public void OnClick()
        {
            SingletonMonoBehaviour<Main>.Instance.Quit(true);
        }
    }
}
