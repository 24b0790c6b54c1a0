/*
 * Classifies the device by display diagonal: under 6.9 inches is SmartPhone, so a 6.1-inch screen
 * is a smartphone and 6.9 or more is Tablet.
 */
using UnityEngine;

namespace Assets.Scripts.Platform.Device
{
    public static class DeviceInfo
    {
        public enum DeviceType
        {
            SmartPhone,
            Tablet
        }

        private static readonly float MinimumTabletSizeByInch = 6.9f;

        public static DeviceType GetDeviceType()
        {
            if (DisplayInfo.GetSizeByInch() < MinimumTabletSizeByInch)
            {
                return DeviceType.SmartPhone;
            }
            return DeviceType.Tablet;
        }
    }
}
