// Stand-ins for the maker's device drivers (TRCDev.Devices) of the altimeter, wet compass, VOR,
// heading indicator and Hobbs meter, a library that is not on this machine. They drive no
// hardware: they keep what the program hands them, readable, and take the knob inputs from the
// device's report.
namespace TRCDev.Devices
{
    public class Device
    {
        public int Id { get; }
        public int Handle { get; }
        public bool Running { get; private set; }
        public virtual byte[] BufferIn { get; set; }

        public Device(int id, int handle)
        {
            Id = id;
            Handle = handle;
        }

        public void Start()
        {
            Running = true;
        }

        public void Halt()
        {
            Running = false;
        }
    }

    public class ALTI : Device
    {
        public int TargetAlt { get; set; }
        public double TargetPressure { get; set; }
        public int RegSetting { get; set; }

        /// <summary>
        /// 1 a knob step up, 2 a step down, else 0.
        /// </summary>
        public int RotState { get; set; }

        public ALTI(int pid, int handle) : base(pid, handle) { }

        public override byte[] BufferIn
        {
            get => base.BufferIn;
            set
            {
                base.BufferIn = value;
                RotState = (value[2] == 1 || value[2] == 2) ? value[2] : 0;
            }
        }
    }

    public class WC : Device
    {
        public double Bearing { get; set; }

        public WC(int pid, int handle) : base(pid, handle) { }
    }

    public class VOR1 : Device
    {
        public sbyte LocValue { get; set; }
        public sbyte GlideValue { get; set; }
        public byte NavPos { get; set; }
        public byte GSPos { get; set; }

        public VOR1(int pid, int handle) : base(pid, handle) { }
    }

    public class HDG : Device
    {
        public double Bearing { get; set; }

        /// <summary>
        /// The heading bug in whole degrees, from report bytes 2 and 3, high byte first.
        /// </summary>
        public int BugSetting { get; set; }

        public HDG(int pid, int handle) : base(pid, handle) { }

        public override byte[] BufferIn
        {
            get => base.BufferIn;
            set
            {
                base.BufferIn = value;
                BugSetting = (value[2] << 8) | value[3];
            }
        }
    }

    public class Hobbs : Device
    {
        public bool MasterSwitch { get; set; }

        public Hobbs(int id, int handle) : base(id, handle) { }
    }
}
