/*
 * Holds one Shift_JIS encoding used by the archive helpers; inside this namespace the name
 * Encoding means this class, not System.Text.Encoding.
 */
using System.Text;

namespace Assets.Scripts.Core.Utils
{
    public static class Encoding
    {
        //------------------------------------------------------
        // Public: Member
        //------------------------------------------------------
        public static readonly System.Text.Encoding ShiftJis = System.Text.Encoding.GetEncoding("shift_jis");
    }
}
