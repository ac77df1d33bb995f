using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DORNEVIK.G1000.XPControl;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XPControl.Tests
{
    /// <summary>
    /// Runs frmMain on a thread of its own, as Program does, from the output folder; plays the
    /// devices through the HID stand-in and the simulator through the simulator stand-in.
    /// </summary>
    public sealed class Cockpit : IDisposable
    {
        public const int Vendor = 0x0D55;

        /// <summary>
        /// The last subscription that XPlaneConnect sends (the dataref of LED_Mkr).
        /// </summary>
        private const string LastSub = "sub sim/cockpit2/radios/actuators/audio_marker_enabled";

        public frmMain Form;
        public readonly Simulator Simulator;
        private readonly List<string> sent = new List<string>();
        private readonly List<int> plugged = new List<int>();
        private readonly List<Exception> errors = new List<Exception>();
        private readonly Thread ui;

        public Cockpit(bool simulator = true)
        {
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Cockpit).Assembly.Location);
            if (simulator)
                Simulator = new Simulator(5040, line => { lock (sent) sent.Add(line); });

            var loaded = new ManualResetEventSlim();
            ui = new Thread(() =>
            {
                Application.ThreadException += (s, e) => { lock (errors) errors.Add(e.Exception); };
                Form = new frmMain();
                Form.Shown += (s, e) => loaded.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            // A hung window then fails its test instead of keeping the test run alive.
            ui.IsBackground = true;
            ui.Start();
            Assert.True(loaded.Wait(10000), "the main window did not open");
            if (simulator)
                Assert.True(Until(() => Count(LastSub) > 0), "no subscriptions arrived");
        }

        /// <summary>
        /// The lines the program sent to the simulator, oldest first.
        /// </summary>
        public string[] Sent
        {
            get { lock (sent) return sent.ToArray(); }
        }

        public int Count(string line)
        {
            return Sent.Count(s => s == line);
        }

        /// <summary>
        /// Plugs a device and waits until the window has handled the plug message.
        /// </summary>
        public int Plug(int product, int vendor = Vendor)
        {
            int handle = HIDDLLInterface.Plug(vendor, product);
            plugged.Add(handle);
            On(() => true);
            return handle;
        }

        /// <summary>
        /// Queues a report and waits until the window has handled its read message.
        /// </summary>
        public void Report(int handle, params byte[] report)
        {
            HIDDLLInterface.Report(handle, report);
            On(() => true);
        }

        /// <summary>
        /// Sends simulator updates, then waits for the program to read them.
        /// </summary>
        public void Update(params string[] lines)
        {
            foreach (string line in lines)
                Simulator.Send(line);
            Thread.Sleep(300);
        }

        /// <summary>
        /// Runs f on the window's thread.
        /// </summary>
        public T On<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        /// <summary>
        /// Reads a field of frmMain.
        /// </summary>
        public T Get<T>(string field)
        {
            return (T)typeof(frmMain).GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);
        }

        public Color Back(string label)
        {
            return On(() => Get<ToolStripStatusLabel>(label).BackColor);
        }

        public bool Connected()
        {
            return Until(() => On(() => Get<CheckBox>("chkConnected").Checked));
        }

        public string Text(string control)
        {
            return On(() => Get<Control>(control).Text);
        }

        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Closes the window as its user does, and waits for Application.Run to return.
        /// </summary>
        public void Close()
        {
            Form.BeginInvoke((Action)Form.Close);
            Assert.True(ui.Join(10000), "the window did not close");
        }

        public void Dispose()
        {
            try
            {
                if (ui.IsAlive)
                    Close();
            }
            finally
            {
                foreach (int handle in plugged)
                    HIDDLLInterface.Unplug(handle);
                Simulator?.Dispose();
            }
            lock (errors)
                Assert.Empty(errors);
        }
    }
}
