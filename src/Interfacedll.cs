/*
 * Declares cdecl P/Invoke entry points into Gauges17.dll, each bound to its exported symbol name.
 * Each takes readings plus a calibration array and returns a converted value. Taltdata and TCustom
 * are passed by reference, so the native side reads the caller's copy and can update it between
 * calls.
 */
using System.Runtime.InteropServices;

namespace DORNEVIK.G1000.XPControl
{
    internal static class Interfacedll
    {
        /// <summary>
        /// C# structs use sequential layout by default, so field order decides what the native code
        /// reads. Reordering or adding fields shifts every later field.
        /// </summary>
        public struct TCustom
        {

            public int factor;
            public int boost;
            public int max;
        }

        public struct Taltdata
        {

            public int kheight;
            public int closecnt;
            public int state;
            public int lasteightlow;
            public int init;
        }

        /// <summary>
        /// The export is found by this exact string, so the parameter list here must match the
        /// native function for arguments to arrive correctly.
        /// </summary>
        [DllImport("Gauges17.dll", EntryPoint = "@convert_alti$qfiiiiipip8taltdata", CallingConvention = CallingConvention.Cdecl)]
        public static extern int convert_alti(float target, int pot1, int pot2, int pot3, int pot4, int iPhoto, int[] calibration, ref Taltdata AltData);

        [DllImport("Gauges17.dll", EntryPoint = "_convert_ana", CallingConvention = CallingConvention.Cdecl)]
        public static extern double convert_ana(int pot1, int pot2, int[] calibration, int Device);

        [DllImport("Gauges17.dll", EntryPoint = "@convert_sservo$qfiipiip7tcustom", CallingConvention = CallingConvention.Cdecl)]
        public static extern int convert_sservo(float target, int pot1, int pot2, int[] calibration, int device, ref TCustom Custom);
    }
}
