/*
 * Maps Unity's Application.internetReachability to a yes/no availability answer and to a
 * three-value network type. Both methods read the property again on every call and keep no state.
 * IsAvailable treats anything other than NotReachable as available. GetAvailableNetwork tells
 * local-area (WiFi) apart from carrier data (Mobile) and falls back to None.
 */
using UnityEngine;

namespace Assets.Scripts.Platform.Network
{
    public static class NetworkCondition
    {
        /// <summary>
        /// 利用可能なネットワークタイプ
        /// </summary>
        public enum NetworkType
        {
            /// <summary>
            /// Mobile is pinned to 0, so WiFi is 1 and None is 2, matching the numbers documented
            /// on GetAvailableNetwork; reordering the members would change those numeric values.
            /// </summary>
            Mobile = 0,
            WiFi,
            None,
        }

        /// <summary>
        /// 利用可能なネットワークか
        /// </summary>
        /// <returns>true:利用可能/false:利用不可</returns>
        public static bool IsAvailable()
        {
            // Application.internetReachabilityをみて判断する
            // 0: NetworkReachability.NotReachable - ネットワーク接続を確認できない
            // 1: NetworkReachability.ReachableViaCarrierDataNetwork - キャリアデータネットワーク経由
            // 2: NetworkReachability.ReachableViaLocalAreaNetwork - WiFi経由

            bool reachable = false;
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                reachable = true;
            }
            return reachable;
        }

        /// <summary>
        /// 利用可能なネットワークタイプを返す
        /// </summary>
        /// <returns>モバイル（3G/4G/5G）:0(Mobile),Wi-FI:1(WiFi),なし:2(None)</returns>
        public static NetworkType GetAvailableNetwork()
        {
            // NetworkReachability:Network.NotReachable - ネットワーク接続を確認できない
            // NetworkReachability:Network.ReachableViaCarrierDataNetwork - キャリアデータネットワーク経由
            // NetworkReachability:Network.ReachableViaLocalAreaNetwork - WiFi経由
            NetworkType result = NetworkType.None;
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                result = NetworkType.WiFi;
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                result = NetworkType.Mobile;
            }
            else
            {
                // Reached for NotReachable and for any reachability value not matched above.
                result = NetworkType.None;
            }

            return result;
        }
    }
}
