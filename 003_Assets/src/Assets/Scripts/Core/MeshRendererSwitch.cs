/*
 * Turns the MeshRenderer on the same GameObject on or off, but leaves it unchanged for type 外壁,
 * 内壁, 天井, 屋根 or 床.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// メッシュレンダーオンオンオフ
    /// </summary>
    public class MeshRendererSwitch : MonoBehaviour
    {
        /// <summary>
        /// メッシュレンダーオン/オフ
        /// </summary>
        /// <param name="IsOn"></param>
        public void SwitchOnOff(bool IsOn,BuzaiType type)
        {
            if(type==BuzaiType.外壁
                || type== BuzaiType.内壁
                || type== BuzaiType.天井
                || type == BuzaiType.屋根
                || type== BuzaiType.床)
            {
                return;
            }
            GetComponent<MeshRenderer>().enabled = IsOn;
        }
    }
}
