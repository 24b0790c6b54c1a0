/*
 * Searches for a phrase and tests equality using a Japanese culture comparison that ignores
 * character width, so full-width "ＡＢＣ" matches half-width "ABC"; case still counts.
 */
using System.Globalization;

namespace Assets.Scripts.Core.Utils
{
    public static class StringExtensions
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static bool ContainsPhrase(this string text, string phrase)
        {
            // IndexOf returns -1 when the phrase is absent, so any non-negative position means it
            // was found.
            return (ci.IndexOf(text, phrase, CompareOptions.IgnoreWidth) >= 0);
        }

        public static bool EqualsPhrase(this string text, string phrase)
        {
            return (ci.Compare(text, phrase, CompareOptions.IgnoreWidth) == 0);
        }

        //------------------------------------------------------
        // Private: Member
        //------------------------------------------------------
        private static readonly CompareInfo ci = CompareInfo.GetCompareInfo("ja-JP");
    }
}
