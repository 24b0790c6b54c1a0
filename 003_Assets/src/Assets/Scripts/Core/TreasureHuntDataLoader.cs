/*
 * Reads treasure hunt JSON data from a zip file and returns it, or null when the entry is absent
 * or reading fails.
 */
using System;
using Assets.Scripts.Core.JsonData;

namespace Assets.Scripts.Core
{
    public static class TreasureHuntDataLoader
    {
        public static JsonTreasureHuntData LoadJson(string zipFilePath)
        {
            JsonTreasureHuntData treasureHuntData = null;

            try {
                treasureHuntData = AccessData.FromJsonZipFile<JsonTreasureHuntData>(zipFilePath, JsonManager.InTreasureHuntFileName);
                if (treasureHuntData != null) {
                    DebugWindow.Logging.Debug($"[TreasureHunt] {treasureHuntData}");
                }
                else {
                    DebugWindow.Logging.Debug($"[TreasureHunt] data not found.");
                }
            }
            catch (Exception ex) {
                // Failures are only logged, using the innermost exception's message, and the
                // method then returns null instead of throwing.
                DebugWindow.Logging.Debug(ex.GetBaseException().Message);
            }

            return treasureHuntData;
        }
    }
}
