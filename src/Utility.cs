using System;
using System.Globalization;

namespace LANNOTRA
{
    /// <summary> Number and text conversions of the pages. </summary>
    public class Utility
    {
        /// <summary> The number in the text, or 0 when it is not a number. </summary>
        public static float Str2Float(string text)
        {
            float value;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return 0;
        }

        /// <summary> The value with at least minDecimals and at most maxDecimals decimal places. </summary>
        public static string Float2Str(float value, int minDecimals, int maxDecimals)
        {
            string format = "0." + new string('0', minDecimals) + new string('#', maxDecimals - minDecimals);
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}

namespace Utility
{
    /// <summary> Hands the pages' events on to whoever subscribed; the host program shows them. </summary>
    public static class EventCenter
    {
        public enum ESource { WAIT }

        public static event Action<ESource, string, string> Raised;

        public static void ConfigEvent(ESource source, string caption, string message)
        {
            Action<ESource, string, string> handler = Raised;
            if (handler != null) handler(source, caption, message);
        }
    }
}
