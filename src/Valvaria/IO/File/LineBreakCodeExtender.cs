/*
 * Maps a line break kind to its characters: CR, LF, or CR followed by LF; any other value yields
 * an empty string.
 */
namespace Valvaria.IO.File
{
    public static class LineBreakCodeExtender
    {
        public static string GetCode(this LineBreakCode code)
        {
            switch (code)
            {
                case LineBreakCode.CR:
                    return "\r";
                case LineBreakCode.LF:
                    return "\n";
                case LineBreakCode.CRLF:
                    return "\r\n";
                default:
                    return "";
            }
        }

    }
}
