/*
 * Links USB HID cockpit panels and instruments to X-Plane over a TCP connection that carries one
 * text line per message. DefWndProc turns window message 0x80C8 into plug, unplug and read events;
 * its WParam holds an event code and its LParam a device handle. The plug handler creates one
 * object per product id, and the read handler fills that object's input buffer and calls the
 * matching Process method. timerXPRead connects through XPlaneConnect, whose 'sub' requests also
 * register keys in SubscriptionInt and SubscriptionFloat, and then parses incoming updates into
 * those two dictionaries. The Process methods read the dictionaries to drive the instruments, and
 * turn knob changes and pressed-button flags into 'set' and 'cmd once' lines sent by SendXPMsg.
 * All of this runs on the UI thread, through the two timers and window messages, so the
 * dictionaries and device objects are shared without locks.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

using TRCDev.Devices;

/*
 * 512, 513 = Gauges
 * 646 = Altimeter
 * 648 = HDG
 * 650 = Wet Compass
 * 653 = VOR1
 * 684 = MFD
 * 685 = PFD
 * 688 = Audio
 * 728 = Hobbs
 */
namespace DORNEVIK.G1000.XPControl
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Both bezels use the PFD class. pfd is created for product 0x02AD and mfd for 0x02AC in
        /// FrmMain_OnDevicePlugged, and each stays null until then, which timerReadG1000_Tick
        /// checks before calling ProcessPanel.
        /// </summary>
        private PFD pfd;
        private PFD mfd;
        /// <summary>
        /// Created for product 0x02B0. ProcessAudio only runs from the read case for that product,
        /// after the plug handler has set it.
        /// </summary>
        private Audio audio;
        /// <summary>
        /// Static and internal, so code outside this form can read it. In the shown code only
        /// indices 0, 2 and 3 are written, by ProcessGauges, and the rest stay 0.
        /// </summary>
        internal static double[] TabVal = new double[701];

        /// <summary>
        /// Created in frmMain_Load before any device is handled. The plug handler adds one entry
        /// for each altimeter, wet compass, VOR1, HDG or Hobbs plug, so a repeated plug of the same
        /// product adds a second entry.
        /// </summary>
        private List<CG> ListCG;

        /// <summary>
        /// Name, function text and product id of a connected instrument, filled in by the plug
        /// handler.
        /// </summary>
        public struct CG
        {
            public string Name;
            public string Function;
            public ushort Pid;
        }

        #region Events
        /// <summary>
        /// All four delegates carry the device handle that DefWndProc takes from the message's
        /// LParam.
        /// </summary>
        public delegate void OnDeviceChangeEventHandler(int DeviceHandle);
        public delegate void OnDevicePluggedEventHandler(int DeviceHandle);
        public delegate void OnDeviceReadEventHandler(int DeviceHandle);
        public delegate void OnDeviceUnPluggedEventHandler(int DeviceHandle);

        /// <summary>
        /// Raised by DefWndProc. frmMain_Load attaches handlers for plugged, unplugged and read,
        /// and none for OnDeviceChange, so code 3 messages end at its null check.
        /// </summary>
        public event OnDevicePluggedEventHandler OnDevicePlugged;
        public event OnDeviceUnPluggedEventHandler OnDeviceUnPlugged;
        public event OnDeviceChangeEventHandler OnDeviceChange;
        public event OnDeviceReadEventHandler OnDeviceRead;
        #endregion

        #region Handles to Gauges
        /// <summary>
        /// Holds one Gauge for each plug of product 0x0200 or 0x0201. The read handler sets Func1
        /// and Func2 on every entry with the reporting product id, and FormClosing stops each
        /// entry.
        /// </summary>
        public List<Gauge> ListGauges = new List<Gauge>();

        /// <summary>
        /// Single-instance device objects, each null until its product id is plugged. A later plug
        /// of the same product replaces the reference.
        /// </summary>
        TRCDev.Devices.ALTI Alti0 = null;
        TRCDev.Devices.WC WetCompass = null;
        TRCDev.Devices.VOR1 Vor1 = null;
        TRCDev.Devices.HDG Hdg = null;
        TRCDev.Devices.Hobbs hobbs = null;
        /// <summary>
        /// Last battery state seen by ProcessHobbs, so the log line is written only when that state
        /// changes.
        /// </summary>
        bool hobbsCurrent = false;

        #endregion

        Int16 Vor1_Obs_Previous = -1;
        /// <summary>
        /// Last heading bug value sent to X-Plane. Starting at -1 means the first bug value read is
        /// sent unless it is itself -1.
        /// </summary>
        double Hdg_Bug_Previous = -1;

        /// <summary>
        /// Sequential layout with 1-byte packing, so when marshalled the fields keep their declared
        /// order with no padding. In the shown code only ProcessAlti uses it, as a local holding
        /// Alti_Alt and Alti_Press.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct XPReadings
        {
            /// <summary>
            /// Value read from the VOR to CDI (Command Device Instrument)
            /// </summary>
            internal double VOR1_CDI;

            /// <summary>
            /// Value read from the VOR 2
            /// </summary>
            internal double VOR2_CDI;

            /// <summary>
            /// Value read from the GPS Course HSI
            /// </summary>
            internal double VOR1_GSI;

            /// <summary>
            /// Value read from the VOR 1 TO FROM flag
            /// </summary>
            internal double VOR1_TF;

            /// <summary>
            /// Value read from the VOR 2 TO FROM flag
            /// </summary>
            internal double VOR2_TF;

            /// <summary>
            /// Value read from the Glideslope
            /// </summary>
            internal double VOR1_GS;

            /// <summary>
            /// Value read from the ADF Bearing
            /// </summary>
            internal double ADF_Bearing;

            /// <summary>
            /// Value read from the HDG
            /// </summary>
            internal double HDG_Heading;

            /// <summary>
            /// Value read from the AP Master
            /// </summary>
            internal double ApMaster;

            /// <summary>
            /// Value read from the Fs Trim Position
            /// </summary>
            internal double FsTrimPos;

            /// <summary>
            /// Value read from the Fs Flaps Position
            /// </summary>
            internal double FsFlapsPos;

            /// <summary>
            /// Value read from the Altimeter Displayed in Foot
            /// </summary>
            internal double Alti_Alt;

            /// <summary>
            /// Value read from the Altimeter PSI
            /// </summary>
            internal double Alti_Press;

            /// <summary>
            /// Value read from the Avionic Master Switch
            /// </summary>
            internal double AvionicSwitch;

            /// <summary>
            /// Value read from the Gear component
            /// </summary>
            internal double GearTotal;

            /// <summary>
            /// Value read from the Airspeed component
            /// </summary>
            internal double Ias;

            /// <summary>
            /// Value read from the RA Alt
            /// </summary>
            internal double RaAlt;

            /// <summary>
            /// Value read from the Vertical Speed           
            /// </summary>
            internal double VSpeed;

            /// <summary>
            /// Value read from the Bank
            /// </summary>
            internal double Bank;

            /// <summary>
            /// Value read from the Pitch
            /// </summary>
            internal double Pitch;

            /// <summary>
            /// Value read from the Turnball
            /// </summary>
            internal double Turnball;

            /// <summary>
            /// Value read from the Turn Rate
            /// </summary>
            internal double TurnRate;

            /// <summary>
            /// Value read from the E1 Oil Quantity %
            /// </summary>
            internal double E1OilQty;

            /// <summary>
            /// Value read from the E2 Oil Quantity %
            /// </summary>
            internal double E2OilQty;

            /// <summary>
            /// Value read from the E1 Oil Temperature
            /// </summary>
            internal double E1OilTmp;

            /// <summary>
            /// Value read from the E2 Oil Temperature
            /// </summary>
            internal double E2OilTmp;

            /// <summary>
            /// Value read from the E1 Oil Pressure
            /// </summary>
            internal double E1OilPre;

            /// <summary>
            /// Value read from the E2 Oil Pressure
            /// </summary>
            internal double E2OilPre;

            /// <summary>
            /// Value read from the E1 EGT
            /// </summary>
            internal double E1Egt;

            /// <summary>
            /// Value read from the E2 EGT
            /// </summary>
            internal double E2Egt;

            /// <summary>
            /// Value read from the E1 CHT
            /// </summary>
            internal double E1Cht;

            /// <summary>
            /// Value read from the E2 CHT
            /// </summary>
            internal double E2cht;

            /// <summary>
            /// Value read from the E1 Manifold Pressure
            /// </summary>
            internal double E1Man;

            /// <summary>
            /// Value read from the E2 Manifold Pressure
            /// </summary>
            internal double E2Man;

            /// <summary>
            /// Value read from the E1 Fuel Flow in GPH
            /// </summary>
            internal double E1FFGph;

            /// <summary>
            /// Value read from the E2 Fuel Flow in GPH
            /// </summary>
            internal double E2FFGph;

            /// <summary>
            /// Value read from the E1 Fuel Flow in LB PH
            /// </summary>
            internal double E1FFPph;

            /// <summary>
            /// Value read from the E2 Fuel Flow in LB PH
            /// </summary>
            internal double E2FFPph;

            /// <summary>
            /// Value read from the Fuel Right Tank
            /// </summary>
            internal double FuelRight;

            /// <summary>
            /// Value read from the Fuel Left Tank
            /// </summary>
            internal double FuelLeft;

            /// <summary>
            /// Value read from the Fuel Center Tank
            /// </summary>
            internal double FuelCenter;

            /// <summary>
            /// Value read from the E1 Propeller Pitch
            /// </summary>
            internal double E1Prop;

            /// <summary>
            /// Value read from the E2 Propeller Pitch
            /// </summary>
            internal double E2Prop;

            /// <summary>
            /// Value read from the E1 Turbine Inter Turbine Temp
            /// </summary>
            internal double E1TurbITT;

            /// <summary>
            /// Value read from the E2 Turbine Inter Turbine Temp
            /// </summary>
            internal double E2TurbITT;

            /// <summary>
            /// Value read from the E1 Turbine N1
            /// </summary>
            internal double E1TurbN1;

            /// <summary>
            /// Value read from the E2 Turbine N1
            /// </summary>
            internal double E2TurbN1;
            
            /// <summary>
            /// Value read from the E1 Torque
            /// </summary>
            internal double E1Tor;
            
            /// <summary>
            /// Value read from the E2 Torque
            /// </summary>
            internal double E2Tor;

            /// <summary>
            /// Value read from the Wet Compass
            /// </summary>
            internal double WetCompass;

            /// <summary>
            /// Value read from the Master Bat Switch
            /// </summary>
            internal double MasterBatSwitch;

            /// <summary>
            /// Value read from the Alternator Active
            /// </summary>
            internal double AlternatorActive;

            /// <summary>
            /// Value read from the Electrical Load
            /// </summary>
            internal double ElectricalTotLoad;

            /// <summary>
            /// Value read from the Vacuum
            /// </summary>
            internal double Vacuum;

            /// <summary>
            /// Value read from the Master Alt Switch
            /// </summary>
            internal Boolean MasterAltSwitch;

            /// <summary>
            /// Value read from the Master Av Switch
            /// </summary>
            internal Boolean MasterAvSwitch;

            internal Boolean FuelPumpSwitch;
            internal Boolean BeaconSwitch;
            internal Boolean LandingSwitch;
            internal Boolean TaxiSwitch;
            internal Boolean NavSwitch;
            internal Boolean StrobeSwitch;
            internal Boolean AltStaticSwitch;
            internal Boolean BrakeParkingSwitch;
            internal Boolean FuelValveSwitch;

            /// <summary>
            /// Value read from the Rotor brake action in %
            /// </summary>
            internal double RotBrakeAct;

            /// <summary>
            /// Value read from the Clutch action in %
            /// </summary>
            internal double ClutchAct;

            /// <summary>
            /// Value read from the Rotor temp
            /// </summary>
            internal double RotTemp;

            /// <summary>
            /// Value read from the Rotor chip detector
            /// </summary>
            internal double RotChip;

            /// <summary>
            /// Value read from the Rotor RPM
            /// </summary>
            internal double RotRPM;

            /// <summary>
            /// Value read from the Starter Active
            /// </summary>
            internal double StarterActive;

            /// <summary>
            /// Value read from the AP Alt LOCK
            /// </summary>
            internal double ApAltLock;

            /// <summary>
            /// Value read from the Onground
            /// </summary>
            internal double Onground;

            /// <summary>
            /// Value read from the Gov ACT
            /// </summary>
            internal double GovAct;

            /// <summary>
            /// Value read from the Eng Fire
            /// </summary>
            internal double EngFire;
        }

        public frmMain()
        {
            // Builds the controls and attaches the timer, Load and FormClosing handlers. The
            // designer does not enable either timer, so nothing polls until frmMain_Load turns
            // them on.
            InitializeComponent();
        }

        /// <summary>
        /// Ensures the event log source exists. When the source is absent, SourceExists and
        /// CreateEventSource need administrative rights and throw without them, so a first run
        /// without those rights reaches the catch block.
        /// </summary>
        private void CreateEventLog()
        {
            try
            {
                //Create a new source
                if (!EventLog.SourceExists("TRCUsbFsLink")) //Create event log if source does not exist
                {
                    //Create new event log
                    EventLog.CreateEventSource("TRCUsbFsLink", "TRCLog");
                }
                
                return;
            }
            catch
            {
                MessageBox.Show("Please run this application with Administrator privileges for the first run.\n\nThis is to create the event log.");
                // Close does not throw, so control returns to frmMain_Load, which goes on with the
                // steps after CreateEventLog.
                this.Close();
            }
        }

        /// <summary>
        /// Devices already plugged in at start produce no plug message. Their handles are looked up
        /// and handled here as if just plugged. Product ids 0x02AC, 0x02AD and 0x02B0 are the MFD,
        /// PFD and audio panel.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Runs before anything else in Load. A failure here closes the form, but the remaining
            // Load steps still run.
            CreateEventLog();
            // The X-Plane address comes from settings, and the port stays at the field's 5040.
            // This must happen before timerXPRead is enabled, because its first tick connects to
            // XP_IP.
            XP_IP = DORNEVIK.G1000.XPControl.Properties.Settings.Default.XPlaneIP;

            // Attached before any device is handled. DefWndProc raises these for event codes 4, 1
            // and 2.
            this.OnDeviceRead += new frmMain.OnDeviceReadEventHandler(this.FrmMain_OnDeviceRead);
            this.OnDevicePlugged += new frmMain.OnDevicePluggedEventHandler(this.FrmMain_OnDevicePlugged);
            this.OnDeviceUnPlugged += new frmMain.OnDeviceUnPluggedEventHandler(this.FrmMain_OnDeviceUnPlugged);

            ListCG = new List<CG>();

            bool devReg;
            int handle1, handle2, handle3;

            // The form's window handle is passed to the HID library, and DefWndProc watches for
            // message 0x80C8 on that window.
            devReg = HIDDLLInterface.hidConnect((int)Handle);

            // Looks up vendor 0x0d55 with products 0x02AC, 0x02AD and 0x02B0. A zero handle is
            // taken to mean that device was not found.
            handle1 = HIDDLLInterface.hidGetHandle(0x0d55, 0x02ac);
            handle2 = HIDDLLInterface.hidGetHandle(0x0d55, 0x02ad);
            handle3 = HIDDLLInterface.hidGetHandle(0x0d55, 0x02b0);

            // Only these three panels are looked up here. Gauges or instruments of the same vendor
            // that are already plugged at start are not looked up.
            if (handle1 != 0 || handle2 != 0 || handle3 != 0)
            {
                if (handle1 != 0)
                    FrmMain_OnDevicePlugged(handle1);

                if (handle2 != 0)
                    FrmMain_OnDevicePlugged(handle2);

                if (handle3 != 0)
                    FrmMain_OnDevicePlugged(handle3);
            }
            else
            { 
                // default control, no HID device connected
            }

            // The status starts red, and timerXPRead_Tick turns it green once XPlaneConnect
            // succeeds.
            statusXPlane.Text = "X-Plane : Not Connected";
            statusXPlane.BackColor = Color.Red;

            // Enabling the timers last means the first connect attempt and the first panel pass
            // come after the devices above are set up. timerXPRead ticks every 5 ms, and
            // timerReadG1000 keeps the WinForms default interval.
            timerXPRead.Enabled = true;
            timerReadG1000.Enabled = true;
        }

        void FrmMain_OnGaugeRead(int DeviceHandle)
        {
            // Filters on vendor 0x0d55 like the other device handlers, then reads the product id
            // without acting on it.
            if (HIDDLLInterface.hidGetVendorID(DeviceHandle) != 0x0d55) return;

            int iPid = HIDDLLInterface.hidGetProductID(DeviceHandle);
        }

        /// <summary>
        /// Throws if the TCP connect fails, and timerXPRead_Tick catches this to show Not
        /// Connected. Because it runs on the UI thread, the two half-second sleeps hold the form
        /// for about a second before the subscriptions go out.
        /// </summary>
        private void XPlaneConnect()
        {
            // Uses XP_IP from settings and the fixed XP_Port. The stream is stored so that
            // SendXPMsg can write to it.
            XPClient = new TcpClient(XP_IP, XP_Port);
            XPStream = XPClient.GetStream();
            
            //Send subscription message
            Thread.Sleep(500);
            Thread.Sleep(500);
            // Each call registers a key with value 0 before it sends the 'sub' line. Lookups in
            // the Process methods therefore succeed right after connecting, even before X-Plane
            // has sent any values.
            XPSubscribe("sim/cockpit/radios/nav1_stdby_freq_hz", DataRefType.Int);
            XPSubscribe("sim/cockpit/radios/nav2_stdby_freq_hz", DataRefType.Int);
            XPSubscribe("sim/cockpit/radios/com1_stdby_freq_hz", DataRefType.Int);
            XPSubscribe("sim/cockpit/radios/com2_stdby_freq_hz", DataRefType.Int);

            XPSubscribe("sim/cockpit2/radios/actuators/com1_standby_frequency_khz", DataRefType.Int);
            XPSubscribe("sim/cockpit2/radios/actuators/com2_standby_frequency_khz", DataRefType.Int);

            XPSubscribe("sim/cockpit/autopilot/heading_mag", DataRefType.Float);
            XPSubscribe("sim/cockpit/radios/nav1_obs_degm", DataRefType.Float);
            XPSubscribe("sim/cockpit/radios/nav2_obs_degm", DataRefType.Float);
            XPSubscribe("sim/cockpit/autopilot/altitude", DataRefType.Float);
            XPSubscribe("sim/cockpit2/radios/actuators/HSI_source_select_pilot", DataRefType.Int);

            XPSubscribe("sim/cockpit2/gauges/indicators/altitude_ft_pilot", DataRefType.Float);
            XPSubscribe("sim/cockpit2/gauges/actuators/barometer_setting_in_hg_pilot", DataRefType.Float);

            XPSubscribe("sim/flightmodel/position/indicated_airspeed", DataRefType.Float);
            XPSubscribe("sim/flightmodel/position/theta", DataRefType.Float);
            XPSubscribe("sim/flightmodel/position/alpha", DataRefType.Float);
            XPSubscribe("sim/flightmodel/position/phi", DataRefType.Float);
            XPSubscribe("sim/flightmodel/position/beta", DataRefType.Float);
            XPSubscribe("sim/flightmodel/position/mag_psi", DataRefType.Float);

            XPSubscribe("sim/cockpit/autopilot/heading_mag2", DataRefType.Float);

            XPSubscribe("sim/cockpit2/radios/indicators/nav1_hdef_dots_pilot", DataRefType.Float);
            XPSubscribe("sim/cockpit2/radios/indicators/nav1_vdef_dots_pilot", DataRefType.Float);

            XPSubscribe("sim/cockpit2/radios/indicators/nav1_flag_from_to_pilot", DataRefType.Int);
            XPSubscribe("sim/cockpit2/radios/indicators/nav1_display_vertical", DataRefType.Int);

            // Read by ProcessHobbs, where a value of 1 turns the Hobbs master switch on.
            XPSubscribe("sim/cockpit/electrical/battery_on", DataRefType.Int); // Hobbs

            // Each LED setting holds a dataref and a value. PropSplit.Property picks the dataref
            // to subscribe, and XPSubscribe skips a blank result; ProcessAudio later compares the
            // received value with PropSplit.ValueInt of the same setting.
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_DME), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_MicCom1), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_MicCom2), DataRefType.Int);

            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com1), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com2), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Nav1), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Nav2), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_ADF), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Mkr), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_MicCom3), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com3), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com12), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Tel), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_PA), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Spkr), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_HiSense), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Aux), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_ManSQ), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Play), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Pilot), DataRefType.Int);
            XPSubscribe(PropSplit.Property(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_CoPlt), DataRefType.Int);
            return;
        }

        /// <summary>
        /// Registers the dataref in the dictionary that matches its type, then asks X-Plane for
        /// updates with 'sub &lt;dataref&gt;'. A null or blank dataref does nothing.
        /// </summary>
        private void XPSubscribe(string dataref, DataRefType type)
        {
            if (dataref != null && dataref.Trim() != string.Empty)
            {
                switch (type)
                {
                    case DataRefType.Int:
                        // ContainsKey stops a repeat call from throwing, and it keeps the last
                        // received value instead of resetting it to 0.
                        if (!SubscriptionInt.ContainsKey(dataref))
                            SubscriptionInt.Add(dataref, 0);
                        break;

                    case DataRefType.Float:
                        if (!SubscriptionFloat.ContainsKey(dataref))
                            SubscriptionFloat.Add(dataref, 0);
                        break;

                    default:
                        break;
                }

                // Sent even when the key already existed, so every reconnect subscribes to each
                // dataref again.
                string sCmd = string.Format("sub {0}", dataref);
                SendXPMsg(sCmd);
            }
        }

        private void XPSet(string dataref, string value)
        {
            // The value string is sent as given, for example 'set sim/cockpit/autopilot/altitude
            // 3500'. There is no check that the dataref was subscribed.
            string sCmd = string.Format("set {0} {1}", dataref, value);
            SendXPMsg(sCmd);
            
        }

        private void SendXPlaneCommand(string cmd)
        {
            // Sends 'cmd once <cmd>'. A null or blank command, such as an empty button setting,
            // sends nothing.
            if (cmd != null && cmd.Trim() != string.Empty)
            {
                string sCmd = string.Format("cmd once {0}", cmd);
                SendXPMsg(sCmd);
            }
        }

        private void SendXPlaneCommand(string cmd, int repeat)
        {
            // Sends the same line repeat times, so zero or a negative count sends none. This
            // overload has no blank check.
            string sCmd = string.Format("cmd once {0}", cmd);
            for (int i = 0; i < repeat; i++)
            {
                SendXPMsg(sCmd);
            }
        }

        /// <summary>
        /// Appends a line feed to each message and writes it as ASCII. When XPStream is null
        /// (before the first connect or after a drop) or the write fails, the exception is caught
        /// and passed to Log, so callers never see a failure.
        /// </summary>
        private void SendXPMsg(string msg)
        {
            try
            {
                XPStream.Write(Encoding.ASCII.GetBytes(msg + Convert.ToChar(0x0A)), 0, Encoding.ASCII.GetBytes(msg + Convert.ToChar(0x0A)).Length);
            }
            catch (Exception exp)
            {
                Log("Failed to send command to X-Plane");
            }
        }
                
        protected override void DefWndProc(ref Message m)
        {
            // Message 0x80C8 maps WParam 1 to OnDevicePlugged, 2 to OnDeviceUnPlugged, 3 to
            // OnDeviceChange and 4 to OnDeviceRead, each with LParam as the device handle. Any
            // other code is dropped.
            if (m.Msg == 0x80C8)
            {
                if (m.WParam == (IntPtr)1)
                {
                    if (OnDevicePlugged != null)
                        OnDevicePlugged((int)m.LParam);
                }
                else if (m.WParam == (IntPtr)3)
                {
                    if (OnDeviceChange != null)
                        OnDeviceChange((int)m.LParam);
                }
                else if (m.WParam == (IntPtr)2)
                {
                    if (OnDeviceUnPlugged != null)
                        OnDeviceUnPlugged((int)m.LParam);
                }
                else if (m.WParam == (IntPtr)4)
                {
                    if (OnDeviceRead != null)
                        OnDeviceRead((int)m.LParam);
                }
            }
            else
            {
                // All other messages go to the base handler. 0x80C8 messages are consumed above
                // and never reach it.
                base.DefWndProc(ref m);
            }
        }

        public void Log(string message)
        {
            // Returns at once, so every Log call in this form has no effect, including the error
            // reports from SendXPMsg, ProcessAudio and ProcessGauges.
            return;
        }

        /// <summary>
        /// Creates the object for a newly plugged device of vendor 0x0d55, chosen by product id,
        /// and turns on read notification for it. Called through OnDevicePlugged, and directly by
        /// frmMain_Load for panels that are already present.
        /// </summary>
        private void FrmMain_OnDevicePlugged(int DeviceHandle)
        {
            if (HIDDLLInterface.hidGetVendorID(DeviceHandle) != 0x0d55) return;

            int iPid = HIDDLLInterface.hidGetProductID(DeviceHandle);
            
            // The newest message goes on top of the console text.
            xpConsole.Text = string.Format("New Device Product Id : {0}\r\n", iPid) + xpConsole.Text;
            Gauge g = null;

            switch (iPid)
            {
                case 0x0286:
                    // The altimeter, wet compass, VOR1 and HDG objects get the device handle and
                    // are started as soon as they are created.
                    Alti0 = new TRCDev.Devices.ALTI(iPid, DeviceHandle);
                    ListCG.Add(new CG { Name = "TRC ALT0", Function = "Altimeter", Pid = (ushort) iPid });
                    Log("ALT0 Connected");
                    if (Alti0 != null) { Log("Starting ALT"); Alti0.Start(); }
                    break;

                case 0x028a:
                    WetCompass = new TRCDev.Devices.WC(iPid, DeviceHandle);
                    ListCG.Add(new CG { Name = "TRC WETCOMPASS", Function = "Wet Compass", Pid = (ushort)iPid });
                    Log("WETCOMPASS Connected");
                    if (WetCompass != null) { Log("Starting WetCompass"); WetCompass.Start(); }           
                    break;

                case 0x028d:
                    Vor1 = new TRCDev.Devices.VOR1(iPid, DeviceHandle);
                    ListCG.Add(new CG { Name = "TRC VOR1", Function = "VOR1", Pid = (ushort)iPid });
                    Log("VOR1 Connected");                   
                    if (Vor1 != null) { Log("Starting VOR1"); Vor1.Start(); }                  
                    break;

                case 0x0288:
                    Hdg = new TRCDev.Devices.HDG(iPid, DeviceHandle);
                    ListCG.Add(new CG { Name = "TRC HDG", Function = "HDG", Pid = (ushort)iPid });
                    Log("HDG Connected");
                    if (Hdg != null) { Log("Starting HDG"); Hdg.Start(); }
                    break;

                case 0x0200:
                    // Both generic gauge products get the form's window handle as well as the
                    // device handle, plus a logger bound to Log.
                    g = new Gauge(iPid, Handle, DeviceHandle);
                    g.logger = new Logger(this.Log);
                    ListGauges.Add(g);
                    break;

                case 0x0201:
                    g = new Gauge(iPid, Handle, DeviceHandle);
                    g.logger = new Logger(this.Log);
                    ListGauges.Add(g);
                    break;

                case 0x02d8:
                    // The Hobbs object is built from the fixed arguments 1 and 0, not from the
                    // device handle.
                    hobbs = new TRCDev.Devices.Hobbs(1, 0); //Default Value 1
                    ListCG.Add(new CG { Name = "Hobbs", Function = "Hobbs", Pid = (ushort)iPid });
                    Log("Hobbs Connected");
                    if (hobbs != null) { Log("Starting Hobbs"); hobbs.Start(); }
                    break;

                case 0x02ac:
                    // The PFD and MFD use the same class, told apart by product id. Read
                    // notification is enabled here and again after the switch.
                    mfd = new PFD(iPid);
                    HIDDLLInterface.hidSetReadNotify(DeviceHandle, true);
                    statusMFD.BackColor = Color.Green;
                    break;

                case 0x02ad:
                    pfd = new PFD(iPid);
                    HIDDLLInterface.hidSetReadNotify(DeviceHandle, true);
                    statusPFD.BackColor = Color.Green;
                    break;

                // Products 0x02AE and 0x02AF are accepted but get no object.
                case 0x02ae:
                    break;

                case 0x02af:
                    break;

                case 0x02b0:
                    audio = new Audio();
                    audio.logger = new Logger(this.Log);
                    HIDDLLInterface.hidSetReadNotify(DeviceHandle, true);
                    statusAudio.BackColor = Color.Green;
                    break;

                default:
                    break;
            }

            // Read notification is enabled for every device of this vendor, including products the
            // switch does not handle. Their reads land in the default case of
            // FrmMain_OnDeviceRead.
            HIDDLLInterface.hidSetReadNotify(DeviceHandle, true);
            return;
        }

        /// <summary>
        /// Only the PFD, MFD and audio panel are stopped: notification is turned off, the object is
        /// halted, and its status goes red. The references are kept, so timerReadG1000_Tick still
        /// calls ProcessPanel for a halted panel. Gauges and single instruments are not touched.
        /// </summary>
        private void FrmMain_OnDeviceUnPlugged(int DeviceHandle)
        {
            if (HIDDLLInterface.hidGetVendorID(DeviceHandle) != 0x0d55) return;

            int iPid = HIDDLLInterface.hidGetProductID(DeviceHandle);

            switch (iPid)
            {
                //G1000
                case 0x02ac:
                    HIDDLLInterface.hidSetReadNotify(DeviceHandle, false);
                    mfd.Halt();
                    statusMFD.BackColor = Color.Red;
                    break;

                case 0x02ad:
                    HIDDLLInterface.hidSetReadNotify(DeviceHandle, false);
                    pfd.Halt();
                    statusPFD.BackColor = Color.Red;
                    break;

                case 0x02ae:
                    break;

                case 0x02af:
                    break;

                case 0x02b0:
                    HIDDLLInterface.hidSetReadNotify(DeviceHandle, false);
                    audio.Halt();
                    statusAudio.BackColor = Color.Red;
                    break;

                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Dispatches a read notification by product id. Generic gauges only trigger ProcessGauges.
        /// Single instruments receive their report in BufferIn and then run their Process method.
        /// The PFD, MFD and audio panel also show the raw report bytes in the debug text boxes.
        /// </summary>
        private void FrmMain_OnDeviceRead(int DeviceHandle)
        {
            string logs = string.Empty;
            // A new 9-byte buffer on each call, so each device object receives its own array and
            // later reads do not overwrite it.
            byte[] data = new byte[9];

            if (HIDDLLInterface.hidGetVendorID(DeviceHandle) != 0x0d55) return;

            int iPid = HIDDLLInterface.hidGetProductID(DeviceHandle);

            switch (iPid)
            {
                //Gauges - Vacuum
                #region Generic Gauge - Vacuum
                case 0x0200:
                    // Func1 and Func2 are 0 and 0 for product 0x0200, and 2 and 3 for 0x0201. They
                    // are set on every matching Gauge at each read.
                    foreach (Gauge g in ListGauges)
                    {
                        if (g.PID == 0x0200)
                        { g.Func1 = 0; g.Func2 = 0; }
                    }

                    ProcessGauges();
                    break;
                #endregion

                //Gauges - Others
                #region Generic Gauge - Others
                case 0x0201:
                    foreach (Gauge g in ListGauges)
                    {
                        if (g.PID == 0x0201)
                        { g.Func1 = 2; g.Func2 = 3; }
                    }

                    ProcessGauges();
                    break;
                #endregion

                //Alti
                #region Alti
                case 0x0286:
                    // The report is read through a reference to data[0]. The return value is not
                    // checked in the instrument cases, while the panel cases below skip processing
                    // when it is false.
                    HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    Alti0.BufferIn = data;
                    ProcessAlti();
                    break;
                #endregion

                //Wet Compass
                #region Wet Compass
                case 0x028a:
                    HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    WetCompass.BufferIn = data;
                    ProcessNewGauges();
                    break;
                #endregion

                //VOR
                #region Vor1
                case 0x028d:
                    HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    Vor1.BufferIn = data;
                    ProcessNewGauges();
                    break;
                #endregion

                //HDG
                #region HDG
                case 0x0288:
                    HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    Hdg.BufferIn = data;
                    ProcessNewGauges();
                    break;
                #endregion
                
                //Hobbs
                #region Hobbs
                case 0x02d8:
                    // The Hobbs case reads nothing from the device; a notification only refreshes
                    // its master switch from the subscriptions.
                    ProcessHobbs();
                    break;
                #endregion

                //PFD/MFD
                #region PFD/MFD and AUDIO
                case 0x02ad:
                    // A failed read leaves the panel object unchanged and skips ProcessPanel for
                    // this notification.
                    bool rpfd = HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    if (!rpfd) break;
                    pfd.BufferIn = data;
                    // Builds the bytes as decimal numbers, each followed by a space; for example,
                    // bytes 0, 193 and 5 give '0 193 5 '.
                    foreach (byte s in data)
                    { logs = logs + s.ToString() + " "; }

                    // Byte 1 chooses the debug box: 0xC1, 0xC2 and 0xC3 go to the three PFD boxes,
                    // and any other value is not shown.
                    if (data[1] == 0xC1)
                    { this.rawP193.Text = logs; }

                    if (data[1] == 0xC2)
                    { this.rawP194.Text = logs; }

                    if (data[1] == 0xC3)
                    { this.rawP195.Text = logs; }

                    // The panel is processed right after each report, and also on every
                    // timerReadG1000 tick.
                    ProcessPanel(pfd, PanelType.PFD);
                    break;

                case 0x02ac:
                    rpfd = HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    if (!rpfd) break;
                    mfd.BufferIn = data;
                    foreach (byte s in data)
                    { logs = logs + s.ToString() + " "; }

                    if (data[1] == 0xC1)
                    { this.rawM193.Text = logs; }

                    if (data[1] == 0xC2)
                    { this.rawM194.Text = logs; }

                    if (data[1] == 0xC3)
                    { this.rawM195.Text = logs; }

                    ProcessPanel(mfd, PanelType.MFD);
                    break;
                
                case 0x02ae:
                    break;

                case 0x02af:
                    break;

                case 0x02b0:
                    rpfd = HIDDLLInterface.hidRead(DeviceHandle, ref data[0]);
                    if (!rpfd) break;
                    audio.BufferIn = data;
                    foreach (byte s in data)
                    { logs = logs + s.ToString() + " "; }

                    // The audio panel has only two debug boxes, for 0xC1 and 0xC2.
                    if (data[1] == 0xC1)
                    { this.rawA193.Text = logs; }

                    if (data[1] == 0xC2)
                    { this.rawA194.Text = logs; }

                    ProcessAudio();
                    break;
                #endregion

                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Builds a signed 16-bit value from high byte b1 and low byte b2. For a negative pair (b1
        /// above 127), it takes the two's-complement magnitude by subtracting one, borrowing from
        /// b1 when b2 is 0, inverting both bytes, and negating. Example: 0xFF,0xFE gives b2 0xFD,
        /// then 0x02 with b1 0x00, so 2 and -2. With a borrow: 0xFF,0x00 gives 0xFE,0xFF, inverted
        /// to 0x01,0x00, so 256 and -256.
        /// </summary>
        Int16 FromBigEndian(byte b1,byte b2)
        {
            short sIndicator = 0;

            if (b1 > 127)
            {
                if (b2 == 0)
                    b1 = (byte)(b1 - 1);
                b2 = (byte)(b2 - 1);
                b2 = (byte)(b2 ^ 255);
                b1 = (byte)(b1 ^ 255);
                sIndicator = -1;
            }
            else
                sIndicator = 1;

            Int16 bo1 = (short)((b1 << 8) + b2);
            return (short)(bo1 * sIndicator);
        }

        private void timerReadG1000_Tick(object sender, EventArgs e)
        { 
            // Runs ProcessPanel for each panel already created, even when no report has arrived.
            // Button flags and knob counts held in the panel objects are therefore also picked up
            // between reads.
            if(pfd != null)
                ProcessPanel(pfd, PanelType.PFD);

            if(mfd != null)
                ProcessPanel(mfd, PanelType.MFD);
        }

        /// <summary>
        /// Turns the state of a PFD or MFD object into X-Plane messages. It reads the subscribed
        /// values it needs, compares each rotary count with its stored Previous count and then
        /// stores the current count, and finally sends one command for each pressed-button flag and
        /// clears it. Small moves of the heading, course, COM inner and altitude-hundreds knobs
        /// become 'set' messages built on the subscribed value. The other knobs send one up or down
        /// command per pass.
        /// </summary>
        private void ProcessPanel(PFD g1000, PanelType pt)
        {
            #region List of SUBSCRIPTIONNS
           float hdg = 0;
           float nav1 = 0;
           float nav2 = 0;
           int com1 = 0;
           int com2 = 0;
           float focusaltitude = 0;
           int navsrc = 0;
            #endregion
            
            // All seven lookups must succeed before anything is sent. The values are snapshots
            // that serve as the base for the 'set' messages below.
            try
            {
                //Readings - START
                #region Read Subscriptions
                hdg = SubscriptionFloat["sim/cockpit/autopilot/heading_mag"];
                nav1 = SubscriptionFloat["sim/cockpit/radios/nav1_obs_degm"];
                nav2 = SubscriptionFloat["sim/cockpit/radios/nav2_obs_degm"];

                com1 = SubscriptionInt["sim/cockpit2/radios/actuators/com1_standby_frequency_khz"];
                com2 = SubscriptionInt["sim/cockpit2/radios/actuators/com2_standby_frequency_khz"];

                focusaltitude = SubscriptionFloat["sim/cockpit/autopilot/altitude"];

                navsrc = SubscriptionInt["sim/cockpit2/radios/actuators/HSI_source_select_pilot"];
                #endregion
            }
            catch  
            {
                // An absent key means XPlaneConnect has not yet registered the subscriptions.
                // Returning here before the first connect also skips the Init step, so knob moves
                // made meanwhile are taken in by Init later, while button flags stay set and are
                // sent on the first successful pass.
                this.chkConnected.Checked = false;
                return;
            }
            // Once the keys exist they are never removed, so after a drop this stays checked and
            // the panel keeps running on the last received values.
            this.chkConnected.Checked = true;
            //Readings - END

            string groupcommande = "sim/GPS/g1000n{0}_{1}";

            // The panel number goes into the command name: the PFD gives 1 and the MFD gives 3, so
            // an MFD softkey 1 press sends 'cmd once sim/GPS/g1000n3_softkey1'.
            int panelNum = 0;
            switch (pt)
            {
                case PanelType.PFD:
                    panelNum = 1;
                    break;

                case PanelType.MFD:
                    panelNum = 3;
                    break;
            }

            // On the first successful pass, every Previous count is set to the current count. Knob
            // positions at startup therefore produce no command.
            if (!g1000.Init)
            {
                g1000.RHdgPrevious = g1000.RHdg;
                g1000.RCoursePrevious = g1000.RCourse;
                g1000.RPressPrevious = g1000.RPress;
                g1000.RNavAPrevious = g1000.RNavA;
                g1000.RNavBPrevious = g1000.RNavB;
                g1000.RComAPrevious = g1000.RComA;
                g1000.RComBPrevious = g1000.RComB;
                g1000.RGroupPrevious = g1000.RGroup;
                g1000.RPagePrevious = g1000.RPage;
                g1000.RAlt100Previous = g1000.RAlt100;
                g1000.RAlt1kPrevious = g1000.RAlt1k;
                g1000.RZoomPrevious = g1000.RZoom;
                g1000.Init = true;
            }

            //Push
            if (g1000.PushNav)
            {
                // Each push or switch flag sends one command and is then cleared, so it fires once
                // per press.
                SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav12"));
                // A value of 1 becomes 2, and any other value becomes 1. In this method NumNav
                // only feeds the display text.
                g1000.NumNav = (g1000.NumNav == 1) ? (byte) 2: (byte) 1;
                g1000.PushNav = false;
            }
            if (g1000.PushCom)
            {
                SendXPlaneCommand(string.Format(groupcommande, panelNum, "com12"));
                // Besides the display, NumCom decides which standby frequency the RComA knob
                // changes.
                g1000.NumCom = (g1000.NumCom == 1) ? (byte)2 : (byte)1;
                g1000.PushCom = false;
            }

            //Switch
            if (g1000.SNAV)
            {
                // nav_ff and com_ff are each sent once per switch flag.
                SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_ff"));
                g1000.SNAV = false;
            }
            if (g1000.SCOM)
            {
                SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_ff"));
                g1000.SCOM = false;
            }

            //Rotary
            if (g1000.RHdg > g1000.RHdgPrevious)
            {
                // A rise under 10 adds the difference to the subscribed heading and sets it
                // rounded to whole degrees. For example, heading 90 with a count going from 5 to 8
                // sends 'set sim/cockpit/autopilot/heading_mag 93'. A rise of 10 or more, such as
                // 3 to 254, sends hdg_down instead; a fall is handled the same way in the other
                // direction.
                if ((g1000.RHdg - g1000.RHdgPrevious) < 10) { hdg = hdg + (g1000.RHdg - g1000.RHdgPrevious); XPSet("sim/cockpit/autopilot/heading_mag", hdg.ToString("0")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "hdg_down")); }
            }
            else if (g1000.RHdg < g1000.RHdgPrevious)
            {
                if ((g1000.RHdgPrevious - g1000.RHdg) < 10) { hdg = hdg - (g1000.RHdgPrevious - g1000.RHdg); XPSet("sim/cockpit/autopilot/heading_mag", hdg.ToString("0")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "hdg_up")); }
            }
            // Stored whether or not anything was sent, so each change is handled only once.
            g1000.RHdgPrevious = g1000.RHdg;
            //Rotary

            //Course
            if (navsrc<2)
            {
                // navsrc 0 steers the nav1 OBS and 1 steers nav2. For any other source the course
                // knob sends nothing, but RCoursePrevious is still updated below, so those turns
                // are not replayed later.
                if (g1000.RCourse > g1000.RCoursePrevious)
                {
                    if ((g1000.RCourse - g1000.RCoursePrevious) < 10)
                    {
                        // Example: navsrc 1, nav2 OBS 180, count going from 12 to 14 gives 182 and
                        // 'set sim/cockpit/radios/nav2_obs_degm 182'.
                        double d = (navsrc == 0) ? nav1 : nav2;
                        d = d + (g1000.RCourse - g1000.RCoursePrevious);
                        XPSet(string.Format("sim/cockpit/radios/nav{0}_obs_degm", navsrc + 1), d.ToString("0"));
                    }
                    else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "crs_down")); }
                }
                else if (g1000.RCourse < g1000.RCoursePrevious)
                {
                    if ((g1000.RCoursePrevious - g1000.RCourse) < 10)
                    {
                        double d = (navsrc == 0) ? nav1 : nav2;
                        d = d - (g1000.RCoursePrevious - g1000.RCourse);
                        XPSet(string.Format("sim/cockpit/radios/nav{0}_obs_degm", navsrc + 1), d.ToString("0"));
                    }
                    else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "crs_up")); }
                }
            }
            g1000.RCoursePrevious = g1000.RCourse;
            //Course

            //Press
            if (g1000.RPress > g1000.RPressPrevious)
            {
                // This knob and the ones after it send one command per pass, whatever the size of
                // the change. A rise from 4 to 7 sends a single baro_up, and a rise of 10 or more
                // sends baro_down instead.
                if ((g1000.RPress - g1000.RPressPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "baro_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "baro_down")); }                
            }
            else if (g1000.RPress < g1000.RPressPrevious)
            {
                if ((g1000.RPressPrevious - g1000.RPress) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "baro_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "baro_up")); }
            }
            g1000.RPressPrevious = g1000.RPress;
            //Press

            //NavBoth
            if (g1000.RNavB > g1000.RNavBPrevious)
            {
                // RNavB drives the nav_outer commands here, and RNavA below drives nav_inner, both
                // by the same one-command rule.
                if ((g1000.RNavB - g1000.RNavBPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_outer_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_outer_down")); }
            }
            else if (g1000.RNavB < g1000.RNavBPrevious)
            {
                if ((g1000.RNavBPrevious - g1000.RNavB) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_outer_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_outer_up")); }
            }
            g1000.RNavBPrevious = g1000.RNavB;
            //NavBoth

            //NavLeft
            if (g1000.RNavA > g1000.RNavAPrevious)
            {
                if ((g1000.RNavA - g1000.RNavAPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_inner_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_inner_down")); }
            }
            else if (g1000.RNavA < g1000.RNavAPrevious)
            {
                if ((g1000.RNavAPrevious - g1000.RNavA) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_inner_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav_inner_up")); }
            }
            g1000.RNavAPrevious = g1000.RNavA;
            //NavLeft

            //ComBoth
            if (g1000.RComB > g1000.RComBPrevious)
            {
                // RComB drives com_outer by command, while RComA below changes the standby
                // frequency directly.
                if ((g1000.RComB - g1000.RComBPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_outer_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_outer_down")); }
            }
            else if (g1000.RComB < g1000.RComBPrevious)
            {
                if ((g1000.RComBPrevious - g1000.RComB) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_outer_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_outer_up")); }
            }
            g1000.RComBPrevious = g1000.RComB;
            //ComBoth

            //ComOpposite
            if (g1000.RComA > g1000.RComAPrevious)
            {
                // A change under 10 moves the standby frequency of COM1 or COM2 by 5 kHz per
                // count; NumCom, which PushCom toggles, picks which one. A larger rise sends
                // com_inner_down instead.
                if ((g1000.RComA - g1000.RComAPrevious) < 10)
                {
                    if (g1000.NumCom == 1)
                    {
                        // Each detent moves the standby frequency by 5 kHz. The part below the MHz
                        // is kept in 0..999 by wrapping. Example: 121995 plus two detents gives
                        // 122005, which wraps to 121005.
                        int mhz = com1 - com1 % 1000;
                        com1 = com1 + ((g1000.RComA - g1000.RComAPrevious) * 5);
                        if (com1 - mhz >= 1000) { com1 = com1 - 1000; }
                        if (com1 < mhz) { com1 = com1 + 1000; }
                        XPSet("sim/cockpit2/radios/actuators/com1_standby_frequency_khz", com1.ToString());
                    }
                    else
                    {
                        // The same wrap as for COM1, applied to the COM2 standby value.
                        int mhz = com2 - com2 % 1000;
                        com2 = com2 + ((g1000.RComA - g1000.RComAPrevious) * 5);
                        if (com2 - mhz >= 1000) { com2 = com2 - 1000; }
                        if (com2 < mhz) { com2 = com2 + 1000; }
                        XPSet("sim/cockpit2/radios/actuators/com2_standby_frequency_khz", com2.ToString());
                    }
                }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_inner_down")); }
            }
            else if (g1000.RComA < g1000.RComAPrevious)
            {
                if ((g1000.RComAPrevious - g1000.RComA) < 10)
                {                    
                    if (g1000.NumCom == 1)
                    {
                        // Going down, the wrap adds 1000: 121000 minus one count gives 120995,
                        // which is below 121000 and becomes 121995.
                        int mhz = com1 - com1 % 1000;
                        com1 = com1 - (g1000.RComAPrevious - g1000.RComA) *5;
                        if (com1 - mhz >= 1000) { com1 = com1 - 1000; }
                        if (com1 < mhz) { com1 = com1 + 1000; }
                        XPSet("sim/cockpit2/radios/actuators/com1_standby_frequency_khz", com1.ToString());
                    }
                    else
                    {
                        int mhz = com2 - com2 % 1000;
                        com2 = com2 - (g1000.RComAPrevious - g1000.RComA) *5;
                        if (com2 - mhz >= 1000) { com2 = com2 - 1000; }
                        if (com2 < mhz) { com2 = com2 + 1000; }
                        XPSet("sim/cockpit2/radios/actuators/com2_standby_frequency_khz", com2.ToString());
                    }
                }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "com_inner_up")); }
            }
            g1000.RComAPrevious = g1000.RComA;
            //ComOpposite

            //Page
            if (g1000.RGroup > g1000.RGroupPrevious)
            {
                // RGroup drives the fms_outer commands here, and RPage below drives fms_inner.
                if ((g1000.RGroup - g1000.RGroupPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_outer_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_outer_down")); }
            }
            else if (g1000.RGroup < g1000.RGroupPrevious)
            {
                if ((g1000.RGroupPrevious - g1000.RGroup) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_outer_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_outer_up")); }
            }
            g1000.RGroupPrevious = g1000.RGroup;
            //Page

            //Group
            if (g1000.RPage > g1000.RPagePrevious)
            {
                if ((g1000.RPage - g1000.RPagePrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_inner_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_inner_down")); }
            }
            else if (g1000.RPage < g1000.RPagePrevious)
            {
                if ((g1000.RPagePrevious - g1000.RPage) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_inner_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fms_inner_up")); }
            }
            g1000.RPagePrevious = g1000.RPage;
            //Group

            //Alt1k
            if (g1000.RAlt1k > g1000.RAlt1kPrevious)
            {
                // RAlt1k sends alt_outer commands, while RAlt100 below changes the autopilot
                // altitude directly.
                if ((g1000.RAlt1k - g1000.RAlt1kPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "alt_outer_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "alt_outer_down")); }
            }
            else if (g1000.RAlt1k < g1000.RAlt1kPrevious)
            {
                if ((g1000.RAlt1kPrevious - g1000.RAlt1k) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "alt_outer_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "alt_outer_up")); }
            }
            g1000.RAlt1kPrevious = g1000.RAlt1k;
            //Alt1k

            //Focus Altitude
            if (g1000.RAlt100 > g1000.RAlt100Previous)
            {
                // One pass moves the autopilot altitude by exactly 100 ft, whatever the size of
                // the change. For example, 3500 with a rise of 2 becomes 3600 and is sent as 'set
                // sim/cockpit/autopilot/altitude 3600', while a rise of 10 or more lowers it to
                // 3400.
                if ((g1000.RAlt100 - g1000.RAlt100Previous) < 10) { focusaltitude = focusaltitude + 100; }
                else { focusaltitude = focusaltitude - 100; }
                XPSet("sim/cockpit/autopilot/altitude", focusaltitude.ToString("0"));
            }
            else if (g1000.RAlt100 < g1000.RAlt100Previous)
            {                
                if ((g1000.RAlt100Previous - g1000.RAlt100) < 10) { focusaltitude = focusaltitude - 100; }
                else { focusaltitude = focusaltitude + 100; }
                XPSet("sim/cockpit/autopilot/altitude", focusaltitude.ToString("0"));
            }            
            g1000.RAlt100Previous = g1000.RAlt100;
            //Focus Altitude
            
            g1000.RPagePrevious = g1000.RPage;

            //Zoom
            if (g1000.RZoom > g1000.RZoomPrevious)
            {
                // range_up and range_down follow the same one-command rule.
                if ((g1000.RZoom - g1000.RZoomPrevious) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "range_up")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "range_down")); }
            }
            else if (g1000.RZoom < g1000.RZoomPrevious)
            {
                if ((g1000.RZoomPrevious - g1000.RZoom) < 10) { SendXPlaneCommand(string.Format(groupcommande, panelNum, "range_down")); }
                else { SendXPlaneCommand(string.Format(groupcommande, panelNum, "range_up")); }
            }
            g1000.RZoomPrevious = g1000.RZoom;
            //Zoom
            
            //Buttons
            if (g1000.SSynchro)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "hdg_sync")); g1000.SSynchro = false; }

            // Every button flag below sends one command and is cleared at once. A press is sent a
            // single time even though this method runs after each report and on every
            // timerReadG1000 tick.
            if (g1000.SYncCourse)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "crs_sync")); g1000.SYncCourse = false; }

            if (g1000.PushGPS)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "cursor")); g1000.PushGPS = false; }

            if (g1000.Soft1)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey1")); g1000.Soft1 = false; }
            if (g1000.Soft2)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey2")); g1000.Soft2 = false; }
            if (g1000.Soft3)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey3")); g1000.Soft3 = false; }
            if (g1000.Soft4)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey4")); g1000.Soft4 = false; }

            if (g1000.Soft5)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey5")); g1000.Soft5 = false; }
            if (g1000.Soft6)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey6")); g1000.Soft6 = false; }
            if (g1000.Soft7)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey7")); g1000.Soft7 = false; }

            if (g1000.Soft8)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey8")); g1000.Soft8 = false; }
            if (g1000.Soft9)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey9")); g1000.Soft9 = false; }
            if (g1000.Soft10)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey10")); g1000.Soft10 = false; }
            if (g1000.Soft11)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey11")); g1000.Soft11 = false; }
            if (g1000.Soft12)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "softkey12")); g1000.Soft12 = false; }

            if (g1000.AP)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "ap")); g1000.AP = false; }

            if (g1000.YD)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "yd")); g1000.YD = false; }
            if (g1000.FD5)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fd")); g1000.FD5 = false; }

            if (g1000.HDG)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "hdg")); g1000.HDG = false; }
            if (g1000.NAV)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nav")); g1000.NAV = false; }
            if (g1000.APR)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "apr")); g1000.APR = false; }

            if (g1000.ALT)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "alt")); g1000.ALT = false; }
            if (g1000.VNV)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "vnv")); g1000.VNV = false; }
            if (g1000.VS)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "vs")); g1000.VS = false; }


            if (g1000.NoseDn)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nose_down")); g1000.NoseDn = false; }
            if (g1000.FLC)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "flc")); g1000.FLC = false; }
            if (g1000.NoseUP)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "nose_up")); g1000.NoseUP = false; }

            if (g1000.GoDirect)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "direct")); g1000.GoDirect = false; }

            if (g1000.Menu)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "menu")); g1000.Menu = false; }

            if (g1000.FPL)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "fpl")); g1000.FPL = false; }

            if (g1000.PROC)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "proc")); g1000.PROC = false; }

            if (g1000.CLR)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "clr")); g1000.CLR = false; }

            if (g1000.ENT)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "ent")); g1000.ENT = false; }

            if (g1000.CVol)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "cvol")); g1000.CVol = false; }

            if (g1000.Pan_Push)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "pan_push")); g1000.Pan_Push = false; }

            // The pan flags map W, E, N and S to pan_left, pan_right, pan_up and pan_down.
            if (g1000.Pan_W)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "pan_left")); g1000.Pan_W = false; }
            if (g1000.Pan_E)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "pan_right")); g1000.Pan_E = false; }
            if (g1000.Pan_N)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "pan_up")); g1000.Pan_N = false; }
            if (g1000.Pan_S)
            { SendXPlaneCommand(string.Format(groupcommande, panelNum, "pan_down")); g1000.Pan_S = false; }

            //Display
            if (pt == PanelType.PFD)
            {
                // Only the PFD pass writes this box, for example '1 / 2' for NumCom 1 and NumNav
                // 2. The MFD object keeps its own NumCom and NumNav, which are not shown.
                txtComNav.Text = string.Format("{0} / {1}", g1000.NumCom, g1000.NumNav);
            }
            //Display
        }

        /// <summary>
        /// Treats the first three digits as the major part and the rest as the minor part, adds
        /// amount to the minor part with one wrap into 0..99, and rebuilds the number as major *
        /// 100 + minor. For example, 12395 plus 10 gives minor 105, wrapped to 5, so 12305. It
        /// needs at least four digits, and the result stays in range only while amount is within
        /// ±100.
        /// </summary>
        private int IncDecComMinor(int current, int amount)
        {
            string sCurrent = current.ToString();
            int iMajor = Convert.ToInt32(sCurrent.Substring(0, 3));
            int iMinor = Convert.ToInt32(sCurrent.Substring(3));

            iMinor = iMinor + amount;
            if (iMinor >= 100)
            { iMinor = iMinor - 100; }
            else if (iMinor < 0)
            { iMinor = iMinor + 100; }

            return iMajor * 100 + iMinor;
        }

        //////////////////// Audio ////////////////////
        private void ProcessAudio()
        {
            // Sets every LED from the subscriptions first, then sends the configured command for
            // each pressed button and clears its flag. If any LED lookup throws, as happens before
            // XPlaneConnect has registered the LED datarefs, the method unchecks Connected and
            // returns before the button section, so those flags stay set until a later pass
            // succeeds.
            try
            {
                // Each LED is true when the subscribed value equals the value given in its
                // setting. A blank setting gives false.
                audio.LDME = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_DME);
                audio.LC1Mic = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_MicCom1);
                audio.LC2Mic = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_MicCom2);
                
                audio.LCom1 = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com1);
                audio.LCom2 = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com2);
                audio.LNav1 = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Nav1);
                audio.LNav2 = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Nav2);
                audio.LMkr = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Mkr);
                audio.LADF = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_ADF);

                audio.LC3Mic = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_MicCom3);
                audio.LCom3 = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com3);
                audio.LCom12 = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Com12);
                audio.LTel = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Tel);
                audio.LPA = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_PA);
                audio.LSpkr = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Spkr);
                audio.LHiSense = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_HiSense);
                audio.LAux = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Aux);
                audio.LManSQ = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_ManSQ);
                audio.LPlay = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Play);
                audio.LPilot = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_Pilot);
                audio.LCoPlt = this.GetSubIntPropertyValue(DORNEVIK.G1000.XPControl.Properties.Settings.Default.LED_CoPlt);

                //LED - END
            }
            catch (Exception exp)
            {
                this.chkConnected.Checked = false;
                Log(exp.Message);
                return;
            }
            // Reached only when every LED lookup has succeeded.
            this.chkConnected.Checked = true;

            //BTN - START
            if (audio.SMicCom1)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_MicCom1); audio.SMicCom1 = false; }
            // Each button command comes straight from a setting. A blank setting sends nothing,
            // but the flag is still cleared.
            if (audio.SMicCom2)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_MicCom2); audio.SMicCom2 = false; }

            if (audio.SMicCom3)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_MicCom3); audio.SMicCom3 = false; }
            if (audio.SCom1)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Com1); audio.SCom1 = false; }

            if (audio.SCom2)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Com2); audio.SCom2 = false; }
            if (audio.SCom3)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Com3); audio.SCom3 = false; }

            if (audio.SCom12)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Com12); audio.SCom12 = false; }
            if (audio.STel)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Tel); audio.STel = false; }

            if (audio.SPA)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_PA); audio.SPA = false; }
            if (audio.SSpkr)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Spkr); audio.SSpkr = false; }

            if (audio.SMkr)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_MkrMute); audio.SMkr = false; }
            if (audio.SHiSense)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_HiSense); audio.SHiSense = false; }

            if (audio.SNav1)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_NAV1); audio.SNav1 = false; }
            if (audio.SNav2)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_NAV2); audio.SNav2 = false; }

            if (audio.SDME)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_DME); audio.SDME = false; }
            if (audio.SADF)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_ADF); audio.SADF = false; }

            if (audio.SAux)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_AUX); audio.SAux = false; }
            if (audio.SManSQ)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_ManSQ); audio.SManSQ = false; }

            if (audio.SPlay)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Play); audio.SPlay = false; }
            if (audio.SPilot)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_Pilot); audio.SPilot = false; }
            if (audio.SCoPlt)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_CoPlt); audio.SCoPlt = false; }
            //BTN - END

            if (audio.DisplayBackup)
            { SendXPlaneCommand(DORNEVIK.G1000.XPControl.Properties.Settings.Default.Btn_DisplayBackup); audio.DisplayBackup = false; }
        }

        /// <summary>
        /// Property holds both a dataref and a value: PropSplit.Property gives the key into
        /// SubscriptionInt, and PropSplit.ValueInt gives the value to compare. A key that is not in
        /// the dictionary throws KeyNotFoundException to the caller.
        /// </summary>
        private bool GetSubIntPropertyValue(string Property)
        {
            if (Property != null && Property.Trim() != string.Empty)
                return (SubscriptionInt[PropSplit.Property(Property)] == PropSplit.ValueInt(Property));
            return false;
        }
        //////////////////// Audio ////////////////////

        //////////////////// Alti ////////////////////
        private void ProcessAlti()
        {
            // Runs on each altimeter report. It sends the current altitude and barometric pressure
            // to the altimeter as targets, and turns the altimeter's knob state into barometer
            // commands.
            XPReadings readings = new XPReadings();

            //Altimeter - Alt and Press - START
            #region Altimeter - Alt and Press
            // A missing key means the subscriptions have not been registered yet (no simulator
            // connection). In that case the pass is abandoned, and a knob step waits for the next.
            try
            {
                float alt_ind_pilot = SubscriptionFloat["sim/cockpit2/gauges/indicators/altitude_ft_pilot"];
                // Rounded to whole feet through a string: 5234.6 becomes '5235' and then 5235.0.
                readings.Alti_Alt = Convert.ToDouble(alt_ind_pilot.ToString("0"));
                // The barometer setting in inches of mercury times 33.8639 gives hectopascals, so
                // 29.92 becomes about 1013.2.
                readings.Alti_Press = Convert.ToDouble(SubscriptionFloat["sim/cockpit2/gauges/actuators/barometer_setting_in_hg_pilot"]) * 33.8639;
            }
            catch
            {
                return;
            }
            //Altimeter - Alt and Press - END
            #endregion

            if (Alti0 != null)
            {
                // The targets are set on every altimeter read, whether or not the values have
                // changed.
                Alti0.TargetAlt = Convert.ToInt32(readings.Alti_Alt);
                Alti0.TargetPressure = readings.Alti_Press;
                Alti0.RegSetting = 0;

                // RotState 1 sends barometer_up and 2 sends barometer_down, one command per read,
                // and the state is then reset to 0 so the same turn is not sent twice. Any other
                // value sends nothing.
                if (Alti0.RotState == 1)
                {
                    SendXPlaneCommand("sim/instruments/barometer_up");
                    Alti0.RotState = 0;
                }
                else if (Alti0.RotState == 2)
                {
                    SendXPlaneCommand("sim/instruments/barometer_down");
                    Alti0.RotState = 0;
                }
            }
        }
        //////////////////// Alti ////////////////////
        
        //////////////////// Wet Compass(WC), VOR1, HDG ////////////////////
        private void ProcessNewGauges()
        {
            //Wet Compass - START
            if (WetCompass != null)
            {
                // Each instrument has its own try/catch. An absent key or a failed conversion
                // stops only the rest of that instrument's block, and the other instruments are
                // still updated.
                try
                {
                    WetCompass.Bearing = SubscriptionFloat["sim/flightmodel/position/mag_psi"];
                }
                catch { }
            }
            //Wet Compass - END

            //VOR - START
            if (Vor1 != null)
            {
                try
                {
                    // The deflection in dots is multiplied by 50.8, rounded, and converted to a
                    // signed byte, so 1.0 dot gives 51. Above about 2.5 dots the result passes
                    // 127, Convert.ToSByte throws OverflowException, and the remaining VOR
                    // assignments are skipped for that pass.
                    Vor1.LocValue = Convert.ToSByte((50.8 * SubscriptionFloat["sim/cockpit2/radios/indicators/nav1_hdef_dots_pilot"]).ToString("0"));
                    Vor1.GlideValue = Convert.ToSByte((50.8 * SubscriptionFloat["sim/cockpit2/radios/indicators/nav1_vdef_dots_pilot"]).ToString("0"));

                    this.txtNavFromTo.Text = SubscriptionInt["sim/cockpit2/radios/indicators/nav1_flag_from_to_pilot"].ToString();
                    // The from/to flag is shown in txtNavFromTo and then passed to the VOR as a
                    // byte. A negative value makes Convert.ToByte throw, which also skips the
                    // glideslope flag.
                    Vor1.NavPos = Convert.ToByte(SubscriptionInt["sim/cockpit2/radios/indicators/nav1_flag_from_to_pilot"].ToString());
                    Vor1.GSPos = Convert.ToByte(SubscriptionInt["sim/cockpit2/radios/indicators/nav1_display_vertical"].ToString());                    
                }
                catch  { }
            }
            //VOR - END
        
            //HDG - START
            if (Hdg != null)
            {
                try
                {
                    Hdg.Bearing = SubscriptionFloat["sim/flightmodel/position/mag_psi"];

                    // Only a changed bug value is sent, and Hdg_Bug_Previous is updated after
                    // XPSet, so one knob change produces one 'set
                    // sim/cockpit/autopilot/heading_mag2' line.
                    if (Hdg.BugSetting != Hdg_Bug_Previous)
                    {
                        XPSet("sim/cockpit/autopilot/heading_mag2", Hdg.BugSetting.ToString());
                        Hdg_Bug_Previous = Hdg.BugSetting;
                    }
                }
                catch {  }
            }
            //HDG - END
        }
        //////////////////// Wet Compass(WC), VOR1, HDG ////////////////////

        //////////////////// Hobbs ////////////////////
        private void ProcessHobbs()
        {
            //HOBBS - START
            if (hobbs != null)
            {
                // A battery dataref of 1 means on, and any other value counts as off. The log line
                // is written only when that state changes, while MasterSwitch is set on every
                // pass. An absent key before the first connect is swallowed, leaving the switch as
                // it was.
                try
                {
                    //Master Bat Switch
                    if (hobbsCurrent != (SubscriptionInt["sim/cockpit/electrical/battery_on"] == 1))
                        Log("Hobbs : " + SubscriptionInt["sim/cockpit/electrical/battery_on"]);
                    hobbsCurrent = SubscriptionInt["sim/cockpit/electrical/battery_on"] == 1;
                    hobbs.MasterSwitch = hobbsCurrent;
                }
                catch {  }
            }
            //HOBBS - END
        }
        //////////////////// Hobbs ////////////////////

        //////////////////// Gauges ////////////////////
        private void ProcessGauges()
        {
            // Writes rounded values times ten into TabVal: index 0 gets airspeed, 3 gets theta and
            // 2 gets phi. For example, airspeed 123.6 becomes '124' and then 1240. Runs after
            // every X-Plane read and every gauge report. An absent key is caught, and the old
            // TabVal values stay.
            try
            {
                //Vacuum
                TabVal[0] = Convert.ToDouble(SubscriptionFloat["sim/flightmodel/position/indicated_airspeed"].ToString("0")) * 10; //Vacuum
                TabVal[3] = Convert.ToDouble(SubscriptionFloat["sim/flightmodel/position/theta"].ToString("0")) * 10;
                TabVal[2] = Convert.ToDouble(SubscriptionFloat["sim/flightmodel/position/phi"].ToString("0")) * 10;
            }
            catch
            { Log("Cannot read airspeed - if this error continues, subscription may have issues."); }
        }
        //////////////////// Gauges ////////////////////

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every shutdown step has its own try/catch, so a device never plugged (still null) or
            // a halt that throws does not stop the rest. The TCP stream and the client are closed
            // last.
            try
            {
                pfd.Halt();
            }
            catch { }

            try
            {
                mfd.Halt();
            }
            catch { }

            try
            {
                audio.Halt();
            }
            catch { }
            
            try
            {
                Alti0.Halt();
            }
            catch { }

            try
            {
                WetCompass.Halt();
            }
            catch { }

            try
            {
                Vor1.Halt();
            }
            catch { }

            try
            {
                Hdg.Halt();
            }
            catch { }

            try
            {
                hobbs.Halt();
            }
            catch { }

            // Stops every Gauge the plug handler created, continuing past any that throw.
            foreach (Gauge g in ListGauges)
            {
                try
                {
                    g.StopGauge();
                }
                catch { }
            }

            try
            {
                // The stream is closed before the client that owns it.
                XPStream.Close();
                XPStream.Dispose();
            }
            catch { }

            try
            {
                XPClient.Close();
            }
            catch { }
        }


        //External Client Communication - START
        Int32 XP_Port = 5040;
        /// <summary>
        /// Replaced by the XPlaneIP setting in frmMain_Load before the timers start.
        /// </summary>
        String XP_IP = "127.0.0.1";

        /// <summary>
        /// Null means not connected. timerXPRead_Tick creates it through XPlaneConnect and sets it
        /// back to null on any read failure.
        /// </summary>
        TcpClient XPClient = null;
        /// <summary>
        /// Keyed by dataref name. Keys are only added by XPSubscribe and never removed, so after a
        /// drop the last received values stay readable and the Process methods keep using them.
        /// UpdateXPInt and UpdateXPFloat only overwrite keys that already exist.
        /// </summary>
        private Dictionary<string, int> SubscriptionInt = new Dictionary<string, int>();
        private Dictionary<string, float> SubscriptionFloat = new Dictionary<string, float>();
        NetworkStream XPStream = null;

        /// <summary>
        /// Chooses the dictionary in which XPSubscribe registers a dataref.
        /// </summary>
        enum DataRefType
        { Int = 0, Float = 1 };

        /// <summary>
        /// Runs every 5 ms on the UI thread. With a client, it reads whatever has arrived and
        /// updates the subscriptions, gauges and Hobbs. Any failure, or a link the simulator closed,
        /// clears the client, and the next tick reconnects.
        /// </summary>
        private void timerXPRead_Tick(object sender, EventArgs e)
        {
            // The connected branch. While XPClient is null, the else branch below tries to connect
            // on every tick.
            if (XPClient != null)
            {
                try
                {
                    //Successfully connected                   
                    XPStream = XPClient.GetStream();

                    // Poll with a zero timeout returns at once. It is true when data is waiting or
                    // the other side has closed, so the Read below does not block the UI thread.
                    if (XPClient.Client.Poll(0, SelectMode.SelectRead))
                    {
                        // Reads at most one receive buffer's worth per tick; anything more stays
                        // queued for the next tick.
                        Byte[] bytes = new Byte[XPClient.ReceiveBufferSize];
                        int length = XPStream.Read(bytes, 0, XPClient.ReceiveBufferSize);
                        // Readable with nothing to read means the simulator closed the link.
                        if (length == 0)
                            throw new SocketException((int)SocketError.ConnectionReset);
                        // Decoded as ASCII and handed to ProcessXPReadings as one chunk.
                        string strRec = System.Text.Encoding.ASCII.GetString(bytes, 0, length);

                        //Process response messages and store data - START
                        this.ProcessXPReadings(strRec);
                        // Gauges and Hobbs are refreshed right after new values arrive, not only
                        // when their devices report.
                        this.ProcessGauges();
                        this.ProcessHobbs();
                        //Process response messages and store data - END
                    }
                }
                catch (Exception exp)
                {
                    //Connection closed normally or with error
                    XPClient.Close();
                    // Clearing both references sends the next tick into the connect branch. The
                    // dictionaries keep their last values.
                    XPStream = null;
                    XPClient = null;
                }
            }
            else
            {
                try
                {                    
                    // On success the status turns green. Any exception, such as nothing listening
                    // at the address, shows red, and the next tick tries again.
                    XPlaneConnect();
                    statusXPlane.Text = string.Format("X-Plane : {0}", XP_IP);
                    statusXPlane.BackColor = Color.Green;
                }
                catch (Exception exe)
                {
                    statusXPlane.Text = "X-Plane : Not Connected";
                    statusXPlane.BackColor = Color.Red;
                }
            }
        }
                
        /// <summary>
        /// Parses a chunk of update messages of the form 'ui &lt;dataref&gt; &lt;value&gt;' or 'uf
        /// &lt;dataref&gt; &lt;value&gt;' into the dictionaries. Line feeds are removed first, so a
        /// value runs until the next 'u', where the next tag starts. Example: 'ui sim/x 5\nuf sim/y
        /// 1.5\n' becomes 'ui sim/x 5uf sim/y 1.5'. The first pass stores sim/x = 5 and leaves 'uf
        /// sim/y 1.5', and the second stores sim/y = 1.5.
        /// </summary>
        private void ProcessXPReadings(string ret)
        {
            string dataref = string.Empty, val = string.Empty;
            while (ret.Length > 0)
            {
                // Runs on each loop pass, but only the first pass changes anything, since ret has
                // no line feeds after it.
                ret = ret.Replace("\n", "");
                // The greeting 'EXTPLANE 1' is exactly 10 characters long and is cut off whole.
                if (ret.StartsWith("EXTPLANE 1", StringComparison.Ordinal))
                { //RECEIVED DataRefs
                    ret = ret.Substring(10);
                    continue;
                }
                else if (ret.StartsWith("ui", StringComparison.Ordinal)) //ui int_value int_dataref_path
                {
                    // Substring(3) skips the two-letter tag and its space.
                    ret = ret.Substring(3);
                    // If no space follows the dataref, as in a message cut between two reads,
                    // IndexOf returns -1 and Substring throws. The exception leaves this method,
                    // and timerXPRead_Tick drops the connection.
                    dataref = ret.Substring(0, ret.IndexOf(' '));

                    ret = ret.Substring(dataref.Length + 1);
                    // The value ends at the next 'u' (the next tag). Without one it runs to the
                    // end of the chunk, which ends the loop.
                    if (ret.IndexOf('u') != -1)
                    {
                        val = ret.Substring(0, ret.IndexOf('u'));
                        ret = ret.Substring(val.Length);
                    }
                    else
                    {
                        val = ret;
                        ret = "";
                    }
                    // Convert.ToInt32 throws FormatException on a value that is not an integer,
                    // with the same result as a cut message.
                    this.UpdateXPInt(dataref, Convert.ToInt32(val));
                }
                else if (ret.StartsWith("uf", StringComparison.Ordinal)) //ui float_value float_dataref_path
                {
                    ret = ret.Substring(3);
                    dataref = ret.Substring(0, ret.IndexOf(' '));

                    ret = ret.Substring(dataref.Length + 1);
                    if (ret.IndexOf('u') != -1)
                    {
                        val = ret.Substring(0, ret.IndexOf('u'));
                        ret = ret.Substring(val.Length);
                    }
                    else
                    {
                        val = ret;
                        ret = "";
                    }
                    // Parsed with the invariant culture, so a '.' decimal point works whatever the
                    // system locale.
                    this.UpdateXPFloat(dataref, float.Parse(val, CultureInfo.InvariantCulture));
                }
                else
                {
                    // Anything else, such as the rest of a message split between two reads, is
                    // skipped a character at a time up to the next tag.
                    ret = ret.Length > 0 ? ret.Substring(1) : ret;
                }
            }
        }

        #region Update Dicy() Functions

        private void UpdateXPInt(string dataref, int val)
        {
            // Names that XPSubscribe never registered are ignored, so only subscribed datarefs are
            // ever stored.
            if (SubscriptionInt.ContainsKey(dataref)) //Subscribed
                SubscriptionInt[dataref] = val;            
        }

        private void UpdateXPFloat(string dataref, float val)
        {
            // The same rule as UpdateXPInt, for float datarefs.
            if (SubscriptionFloat.ContainsKey(dataref)) //Subscribed
                SubscriptionFloat[dataref] = val;
        }
        #endregion
    }
}
