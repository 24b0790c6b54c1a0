/*
 * Holds product and data version strings from JSON; DataVersionTyped parses data_version and falls
 * back to 0.0 when it cannot be parsed.
 */
using System;

namespace Assets.Scripts.Core.JsonData
{
    [System.Serializable]
    public class JsonApp
    {
        public string data_version;
        public string product_name;
        public string product_version;

        public Version DataVersionTyped => Version.TryParse(data_version, out var result) ? result : new Version();
    }
}
