// Stand-in for the maker's USB HID driver DLL, which is Windows-only and not on this machine, and
// for the devices behind it. The program's side is the hid* calls in the forms the program makes
// them. The device side (Plug, Unplug, Report, Written) lets a test or a try play the hardware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DORNEVIK.G1000.XPControl
{
    public static class HIDDLLInterface
    {
        /// <summary>
        /// The notification message; WParam 1 plugged, 2 unplugged, 4 data ready.
        /// </summary>
        private const int WM_HID = 0x80C8;

        private class Device
        {
            public int Vendor;
            public int Product;
            public bool Notify;
            public Queue<byte[]> Reports = new Queue<byte[]>();
        }

        private static readonly object sync = new object();
        private static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();
        private static readonly Queue<Tuple<int, int, byte[]>> writes = new Queue<Tuple<int, int, byte[]>>();
        private static int lastHandle = 0;
        private static Control window = null;
        private static IntPtr windowHandle;

        private static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Keeps the window that device notifications are posted to.
        /// </summary>
        public static bool hidConnect(int hwnd)
        {
            windowHandle = (IntPtr)hwnd;
            window = Control.FromHandle(windowHandle);
            return window != null;
        }

        public static int hidGetHandle(int vendor, int product)
        {
            lock (sync)
            {
                return devices.Where(d => d.Value.Vendor == vendor && d.Value.Product == product).Select(d => d.Key).FirstOrDefault();
            }
        }

        public static bool hidSetReadNotify(int handle, bool notify)
        {
            lock (sync)
            {
                if (!devices.ContainsKey(handle))
                    return false;
                devices[handle].Notify = notify;
                return true;
            }
        }

        public static int hidGetVendorID(int handle)
        {
            lock (sync)
            {
                return devices.ContainsKey(handle) ? devices[handle].Vendor : 0;
            }
        }

        public static int hidGetProductID(int handle)
        {
            lock (sync)
            {
                return devices.ContainsKey(handle) ? devices[handle].Product : 0;
            }
        }

        /// <summary>
        /// Copies the oldest queued report, at most 9 bytes, into the buffer that data starts.
        /// </summary>
        public static unsafe bool hidRead(int handle, ref byte data)
        {
            byte[] report;
            lock (sync)
            {
                if (!devices.ContainsKey(handle) || devices[handle].Reports.Count == 0)
                    return false;
                report = devices[handle].Reports.Dequeue();
            }

            fixed (byte* p = &data)
            {
                for (int i = 0; i < Math.Min(report.Length, 9); i++)
                    p[i] = report[i];
            }
            return true;
        }

        /// <summary>
        /// Records the first 8 bytes of the buffer that data starts (a gauge's buffer is 8 bytes
        /// long), and says whether such a device is plugged. Only the last 10000 writes are kept.
        /// </summary>
        public static unsafe bool hidWriteEx(int vendor, int product, ref byte data)
        {
            byte[] copy = new byte[8];
            fixed (byte* p = &data)
            {
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = p[i];
            }

            lock (sync)
            {
                writes.Enqueue(Tuple.Create(vendor, product, copy));
                if (writes.Count > 10000)
                    writes.Dequeue();
                return devices.Values.Any(d => d.Vendor == vendor && d.Product == product);
            }
        }

        /// <summary>
        /// Plugs a device and returns its handle. The window hears of it only once it is connected.
        /// </summary>
        public static int Plug(int vendor, int product)
        {
            int handle;
            lock (sync)
            {
                handle = ++lastHandle;
                devices[handle] = new Device { Vendor = vendor, Product = product };
            }
            Post(1, handle, null);
            return handle;
        }

        /// <summary>
        /// The device is forgotten once the window has handled the unplug message.
        /// </summary>
        public static void Unplug(int handle)
        {
            Action forget = () => { lock (sync) devices.Remove(handle); };
            if (!Post(2, handle, forget))
                forget();
        }

        /// <summary>
        /// Queues a report from the device, and tells the window while read notify is on.
        /// </summary>
        public static void Report(int handle, params byte[] report)
        {
            bool notify;
            lock (sync)
            {
                devices[handle].Reports.Enqueue((byte[])report.Clone());
                notify = devices[handle].Notify;
            }
            if (notify)
                Post(4, handle, null);
        }

        /// <summary>
        /// The recorded writes to a device, oldest first.
        /// </summary>
        public static byte[][] Written(int vendor, int product)
        {
            lock (sync)
            {
                return writes.Where(w => w.Item1 == vendor && w.Item2 == product).Select(w => w.Item3).ToArray();
            }
        }

        /// <summary>
        /// Posts the notification: it reaches the window's WndProc later, on the window's thread.
        /// </summary>
        private static bool Post(int kind, int handle, Action after)
        {
            Control target = window;
            if (target == null || target.IsDisposed)
                return false;

            Message m = Message.Create(windowHandle, WM_HID, (IntPtr)kind, (IntPtr)handle);
            target.BeginInvoke((Action)(() =>
            {
                try
                {
                    wndProc.Invoke(target, new object[] { m });
                }
                catch (TargetInvocationException e)
                {
                    // Where a message loop sends what a window procedure throws.
                    Application.OnThreadException(e.InnerException);
                }
                after?.Invoke();
            }));
            return true;
        }
    }
}
