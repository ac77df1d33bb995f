using System;

namespace DORNEVIK.G1000.XPControl
{
    /// <summary>
    /// Splits an LED setting of the form "dataref=value".
    /// </summary>
    internal static class PropSplit
    {
        /// <summary>
        /// The dataref before the "=", or the whole text when there is no "=", so an empty setting
        /// gives an empty string.
        /// </summary>
        public static string Property(string setting)
        {
            int i = setting.IndexOf('=');
            return (i < 0) ? setting : setting.Substring(0, i);
        }

        /// <summary>
        /// The integer after the "=".
        /// </summary>
        public static int ValueInt(string setting)
        {
            return Convert.ToInt32(setting.Substring(setting.IndexOf('=') + 1));
        }
    }
}
