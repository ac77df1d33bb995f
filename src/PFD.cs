/*
 * Turns input reports from a HID panel into button flags and knob readings, and keeps asking the
 * panel for those reports. The constructor starts two threads that share this instance. One writes
 * three short requests to the device on every pass. The other polls every 10 ms for a report that
 * an outside caller has copied in through BufferIn, and decodes it by its second byte. Button
 * flags are only ever raised here, so a flag stays true until a caller writes false through its
 * setter; knob readings are kept raw and halved when read.
 */
using System;
using System.Threading;

namespace DORNEVIK.G1000.XPControl
{
    /// <summary>
    /// Each instance starts two threads as soon as it is constructed and keeps them running until
    /// Halt is called, so every instance needs a matching Halt.
    /// </summary>
    public class PFD
    {
        /// <summary>
        /// Backing fields for the *Previous properties, all starting at 0. Apart from those
        /// properties, this class neither reads nor writes them, so each holds whatever a caller
        /// last stored.
        /// </summary>
        private int _NavPrevious = 0;
        private int _ComPrevious = 0;
        private int _RHdgPrevious = 0;
        private int _RCoursePrevious = 0;
        private int _RPressPrevious = 0;
        private int _RNavAPrevious = 0;
        private int _RNavBPrevious = 0;
        private int _RComAPrevious = 0;
        private int _RComBPrevious = 0;
        private int _RGroupPrevious = 0;
        private int _RPagePrevious = 0;
        private int _RAlt100Previous = 0;
        private int _RAlt1kPrevious = 0;
        private int _RZoomPrevious = 0;

        /// <summary>
        /// Plain flag with no effect anywhere in this class; it starts false.
        /// </summary>
        public bool Init { get; set; }
        public int NavPrevious { get => _NavPrevious; set => _NavPrevious = value; }
        public int ComPrevious { get => _ComPrevious; set => _ComPrevious = value; }

        public int RHdgPrevious { get => _RHdgPrevious; set => _RHdgPrevious = value; }
        public int RCoursePrevious { get => _RCoursePrevious; set => _RCoursePrevious = value; }
        public int RPressPrevious { get => _RPressPrevious; set => _RPressPrevious = value; }
        public int RNavAPrevious { get => _RNavAPrevious; set => _RNavAPrevious = value; }
        public int RNavBPrevious { get => _RNavBPrevious; set => _RNavBPrevious = value; }
        public int RComAPrevious { get => _RComAPrevious; set => _RComAPrevious = value; }
        public int RComBPrevious { get => _RComBPrevious; set => _RComBPrevious = value; }
        public int RGroupPrevious { get => _RGroupPrevious; set => _RGroupPrevious = value; }
        public int RPagePrevious { get => _RPagePrevious; set => _RPagePrevious = value; }
        public int RAlt100Previous { get => _RAlt100Previous; set => _RAlt100Previous = value; }
        public int RAlt1kPrevious { get => _RAlt1kPrevious; set => _RAlt1kPrevious = value; }
        public int RZoomPrevious { get => _RZoomPrevious; set => _RZoomPrevious = value; }

        // [Screens]
        private bool m_CVol;

        // [Radio]
        private bool m_Rel1, m_Rel2, m_Rel3, m_Rel4, m_Rel5, m_Rel6, m_Rel7;
        /// <summary>
        /// Both counts start at 1 and change only through NumNav and NumCom; the receive loop never
        /// touches them.
        /// </summary>
        private byte m_NumNav = 1, m_NumCom = 1;

        // [Buttons]
        private bool m_S1, m_S2, m_S3, m_S4, m_S5, m_S6, m_S7, m_S8, m_S9, m_S10, m_S11, m_S12;
        /// <summary>
        /// The receive loop raises each of these button fields when its byte value shows up.
        /// Nothing here lowers them again, so the value a caller reads can be a press that happened
        /// any time since the caller last cleared it.
        /// </summary>
        private bool m_SNAV, m_Soft1, m_Soft2, m_Soft3, m_Soft4, m_Soft5, m_Soft6, m_Soft7, m_Soft8, m_Soft9, m_Soft10, m_Soft11, m_Soft12;
        private bool m_SCOM, m_S27, m_S28, m_S29, m_S30, m_S31, m_S32, m_S33, m_S34, m_S35, m_S36, m_S37, m_S38;
        /// <summary>
        /// m_SSynchro has no latch field, unlike most of its neighbours, so the receive loop raises
        /// it on every accepted report for as long as the button value is present.
        /// </summary>
        private bool m_SSynchro, m_S40, m_PushNav, m_S42, m_PushCom, m_S44, m_S45;

        // [Knobs]
        private byte[] m_BufferIn;
        /// <summary>
        /// Raw knob bytes copied from reports whose byte 1 is 194 or 195, so each holds a value
        /// from 0 to 255 even though the type is short.
        /// </summary>
        private short m_RS41A, m_RS41B, m_RS42A, m_RS42B, m_RS43A, m_RS43B, m_RS44A, m_RS44B, m_RS45A, m_RS45B;
        /// <summary>
        /// m_RHdg and m_RZoom come from bytes 6 and 8 of the report whose byte 1 is 195.
        /// </summary>
        private short m_RHdg, m_RZoom, m_RS37, m_RS38;

        // [Pan]
        private bool m_Pan_W, m_Pan_N, m_Pan_S, m_Pan_E, m_Pan_NW, m_Pan_NE, m_Pan_SW, m_Pan_SE, m_Pan_Push;

        // [Latches]
        private byte m_LatchPushNav, m_LatchPushCom, m_LatchSNAV, m_LatchSCOM;
        /// <summary>
        /// A latch is 1 while its button value is still seen in the matching byte and 0 once it is
        /// not. This turns a held button into one raised flag per press instead of one per report.
        /// </summary>
        private byte m_LatchS1, m_LatchS2, m_LatchS3, m_LatchS4, m_LatchS5, m_LatchS6, m_LatchS7, m_LatchS8, m_LatchS9, m_LatchS10, m_LatchS11, m_LatchS12;
        private byte m_LatchSoft1, m_LatchSoft2, m_LatchSoft3, m_LatchSoft4, m_LatchSoft5, m_LatchSoft6, m_LatchSoft7, m_LatchSoft8, m_LatchSoft9, m_LatchSoft10, m_LatchSoft11, m_LatchSoft12;
        private byte m_LatchS31, m_LatchS32, m_LatchS33, m_LatchS34, m_LatchS35, m_LatchS36, m_LatchS44, m_LatchS45;
        /// <summary>
        /// Only four pan directions have latches; m_Pan_Push is raised without one, like m_SSynchro
        /// and m_CVol.
        /// </summary>
        private byte m_LatchPanW, m_LatchPanN, m_LatchPanS, m_LatchPanE;

        /// <summary>
        /// Set once by the constructor and passed as the second argument of every hidWriteEx call.
        /// </summary>
        private int m_Pid;
        /// <summary>
        /// Both threads are created with new Thread and never marked as background, so they are
        /// foreground threads and keep the process alive until their loops end.
        /// </summary>
        private Thread PfdThread, RecThread;

        /// <summary>
        /// Written by Halt on the caller's thread and read at the top of both loops. Once it is
        /// true, neither loop starts another pass, and nothing ever sets it back to false.
        /// </summary>
        private bool aborting = false;

        /// <summary>
        /// Raised by the receive loop whenever byte 6 of an accepted button report equals 128.
        /// There is no latch, so a caller that clears it sees it come back on the next accepted
        /// report while that value persists.
        /// </summary>
        public bool CVol { get => m_CVol; set => m_CVol = value; }
        public bool Rel1 { set => m_Rel1 = value; }
        public byte NumNav { get => m_NumNav; set => m_NumNav = value; }
        public bool Rel2 { set => m_Rel2 = value; }
        public bool Rel3 { set => m_Rel3 = value; }
        public bool Rel4 { set => m_Rel4 = value; }
        public bool Rel5 { set => m_Rel5 = value; }
        public bool Rel6 { set => m_Rel6 = value; }
        public bool Rel7 { set => m_Rel7 = value; }
        /// <summary>
        /// FLC through VNV map to report byte 2 values 1, 2, 4, 8, 16, 32, 64 and 128, in that
        /// order. ALT, NoseDn, VS and NoseUP map to byte 3 values 1, 2, 4 and 8.
        /// </summary>
        public bool FLC { get => m_S1; set => m_S1 = value; }
        public bool YD { get => m_S2; set => m_S2 = value; }
        public bool AP { get => m_S3; set => m_S3 = value; }
        public bool HDG { get => m_S4; set => m_S4 = value; }
        public bool FD5 { get => m_S5; set => m_S5 = value; }
        public bool APR { get => m_S6; set => m_S6 = value; }
        public bool NAV { get => m_S7; set => m_S7 = value; }
        public bool VNV { get => m_S8; set => m_S8 = value; }
        public bool ALT { get => m_S9; set => m_S9 = value; }
        public bool NoseDn { get => m_S10; set => m_S10 = value; }
        public bool VS { get => m_S11; set => m_S11 = value; }
        public bool NoseUP { get => m_S12; set => m_S12 = value; }
        public bool SNAV { get => m_SNAV; set => m_SNAV = value; }
        /// <summary>
        /// Soft1 to Soft3 map to byte 3 values 32, 64 and 128. Soft4 to Soft11 map to byte 4 values
        /// 1 through 128, doubling each step, and Soft12 maps to byte 5 value 1.
        /// </summary>
        public bool Soft1 { get => m_Soft1; set => m_Soft1 = value; }
        public bool Soft2 { get => m_Soft2; set => m_Soft2 = value; }
        public bool Soft3 { get => m_Soft3; set => m_Soft3 = value; }
        public bool Soft4 { get => m_Soft4; set => m_Soft4 = value; }
        public bool Soft5 { get => m_Soft5; set => m_Soft5 = value; }
        public bool Soft6 { get => m_Soft6; set => m_Soft6 = value; }
        public bool Soft7 { get => m_Soft7; set => m_Soft7 = value; }
        public bool Soft8 { get => m_Soft8; set => m_Soft8 = value; }
        public bool Soft9 { get => m_Soft9; set => m_Soft9 = value; }
        public bool Soft10 { get => m_Soft10; set => m_Soft10 = value; }
        public bool Soft11 { get => m_Soft11; set => m_Soft11 = value; }
        public bool Soft12 { get => m_Soft12; set => m_Soft12 = value; }
        public bool SCOM { get => m_SCOM; set => m_SCOM = value; }
        public bool S27 => m_S27;
        public bool S28 => m_S28;
        public bool S29 => m_S29;
        public bool S30 => m_S30;
        /// <summary>
        /// Menu, GoDirect, PROC, FPL, ENT and CLR map to byte 5 values 4, 8, 16, 32, 64 and 128.
        /// </summary>
        public bool Menu { get => m_S31; set => m_S31 = value; }
        public bool GoDirect { get => m_S32; set => m_S32 = value; }
        public bool PROC { get => m_S33; set => m_S33 = value; }
        public bool FPL { get => m_S34; set => m_S34 = value; }
        public bool ENT { get => m_S35; set => m_S35 = value; }
        public bool CLR { get => m_S36; set => m_S36 = value; }
        public bool S37 => m_S37;
        public bool S38 => m_S38;
        public bool SSynchro { get => m_SSynchro; set => m_SSynchro = value; }
        public bool S40 => m_S40;
        /// <summary>
        /// PushNav is byte 6 value 1, PushCom value 4, SYncCourse value 8 and PushGPS value 16, all
        /// with latches.
        /// </summary>
        public bool PushNav { get => m_PushNav; set => m_PushNav = value; }
        public bool S42 => m_S42;
        public bool PushCom { get => m_PushCom; set => m_PushCom = value; }
        public bool SYncCourse { get => m_S44; set => m_S44 = value; }
        public bool PushGPS { get => m_S45; set => m_S45 = value; }
        /// <summary>
        /// Each knob reading halves the raw byte with Math.Round in its default to-even mode. For
        /// example, raw 5 gives 2.5 and rounds to 2, raw 7 gives 3.5 and rounds to 4, and raw 255
        /// gives 127.5 and rounds to 128, so results run from 0 to 128.
        /// </summary>
        public short RNavA => (short)Math.Round(m_RS41A / 2.0);
        public short RNavB => (short)Math.Round(m_RS41B / 2.0);
        public short RAlt100 => (short)Math.Round(m_RS42A / 2.0);
        public short RAlt1k => (short)Math.Round(m_RS42B / 2.0);
        public short RComA => (short)Math.Round(m_RS43A / 2.0);
        public short RComB => (short)Math.Round(m_RS43B / 2.0);
        public short RCourse => (short)Math.Round(m_RS44A / 2.0);
        public short RPress => (short)Math.Round(m_RS44B / 2.0);
        public short RPage => (short)Math.Round(m_RS45A / 2.0);
        public short RGroup => (short)Math.Round(m_RS45B / 2.0);
        /// <summary>
        /// Unlike the other knob properties, RS37 and RS38 return the stored value as is, without
        /// halving.
        /// </summary>
        public short RS37 => m_RS37;
        public short RS38 => m_RS38;
        public short RHdg => (short)Math.Round(m_RHdg / 2.0);
        public short RZoom => (short)Math.Round(m_RZoom / 2.0);
        public byte NumCom { get => m_NumCom; set => m_NumCom = value; }
        public bool Pan_W { get => m_Pan_W; set => m_Pan_W = value; }
        public bool Pan_N { get => m_Pan_N; set => m_Pan_N = value; }
        public bool Pan_S { get => m_Pan_S; set => m_Pan_S = value; }
        public bool Pan_E { get => m_Pan_E; set => m_Pan_E = value; }
        public bool Pan_NW { get => m_Pan_NW; set => m_Pan_NW = value; }
        public bool Pan_NE { get => m_Pan_NE; set => m_Pan_NE = value; }
        public bool Pan_SW { get => m_Pan_SW; set => m_Pan_SW = value; }
        public bool Pan_SE { get => m_Pan_SE; set => m_Pan_SE = value; }
        public bool Pan_Push { get => m_Pan_Push; set => m_Pan_Push = value; }
        /// <summary>
        /// Only one input buffer exists. A report written before the receive loop has read the
        /// previous one replaces it, so at most the latest report per 10 ms pass is decoded.
        /// </summary>
        public byte[] BufferIn
        {
            set
            {
                // Copies into the fixed 11-byte buffer. A longer array throws
                // IndexOutOfRangeException after the first 11 bytes have been written, and a null
                // one throws on value.Length. A shorter array leaves the trailing bytes of the
                // earlier report in place.
                for (int i = 0; i <= value.Length - 1; i++)
                    m_BufferIn[i] = value[i];
                // The flag is raised only after the copy. The receive loop clears it before
                // decoding, so a report copied in during decoding raises it again and is picked up
                // on the next pass.
                DataAvailable = true;
            }
        }

        /// <summary>
        /// The buffer is allocated and the Pid stored before either thread starts, because
        /// RecExecute indexes m_BufferIn and PfdExecute reads m_Pid from their first pass. There is
        /// no separate start call: the device is polled from the moment construction returns.
        /// </summary>
        public PFD(int Pid)
        {
            m_BufferIn = new byte[11];

            m_Pid = Pid;

            PfdThread = new Thread(PfdExecute);
            PfdThread.Start();

            RecThread = new Thread(RecExecute);
            RecThread.Start();
        }

        /// <summary>
        /// Returns at once without waiting for the threads to finish. The writer can still finish
        /// its current round of three writes and its 50 ms sleep, and the receiver can finish its
        /// current 10 ms pass. An instance cannot be restarted after Halt.
        /// </summary>
        public void Halt()
        {
            aborting = true;
        }



        /// <summary>
        /// Hand-off flag between the BufferIn setter, which raises it, and RecExecute, which lowers
        /// it before decoding.
        /// </summary>
        private bool DataAvailable = false;
        /// <summary>
        /// Polls every 10 ms, decodes the latest copied report by byte 1, and writes the results
        /// into the fields behind the public properties. Button reports are rate-limited by
        /// Processed and NbProcessed, while knob reports are decoded every time one arrives.
        /// </summary>
        private void RecExecute()
        {
            // Once a button report is handled, further button reports are ignored for ten loop
            // passes. In the pass that handles it, NbProcessed is reset to 0 and then raised to 1
            // at the bottom of the loop. Passes 2 to 10 bring it to 10 and clear Processed, so the
            // eleventh pass is the first that accepts another button report, about 100 ms of
            // sleeps later.
            bool Processed = false;
            byte NbProcessed = 0;

            while (aborting == false)
            {
                if (DataAvailable == true)
                {
                    // Cleared before the buffer is read, so a report copied in while this pass
                    // decodes is still noticed on the next pass.
                    DataAvailable = false;
                    // Byte 1 selects the layout: 193 means buttons, 194 the first knob set and 195
                    // the second. Any other value, including one below 193 that makes the
                    // difference negative, matches no case, and the report is dropped. Byte 0 is
                    // never examined.
                    switch (m_BufferIn[1] - 193)
                    {
                        case 0:
                            {
                                // While Processed is set, a button report is thrown away: its flag
                                // has already been cleared, and no latch is updated. A press and
                                // release that both fall inside the hold-off leave no trace, and a
                                // latch set before it stays 1 until the next accepted report.
                                if (Processed == false)
                                {
                                    // Each check compares the whole byte for equality rather than
                                    // testing a bit. If two buttons on one byte are down together,
                                    // say 1 and 4 giving 5, neither PushNav nor PushCom matches,
                                    // and both latches drop to 0. A flag is raised only when its
                                    // latch was 0, which is the moment of a new press.
                                    if (m_BufferIn[6] == 1)
                                    {
                                        if (m_LatchPushNav == 0)
                                        {
                                            m_PushNav = true;
                                            m_LatchPushNav = 1;
                                        }
                                    }
                                    else
                                        m_LatchPushNav = 0;

                                    if (m_BufferIn[6] == 4)
                                    {
                                        if (m_LatchPushCom == 0)
                                        {
                                            m_PushCom = true;
                                            m_LatchPushCom = 1;
                                        }
                                    }
                                    else
                                        m_LatchPushCom = 0;

                                    // SNAV uses byte 3 value 16, in the same byte as S9 to S12 and
                                    // Soft1 to Soft3, so it is seen only when none of those are
                                    // held at the same moment.
                                    if (m_BufferIn[3] == 16)
                                    {
                                        if (m_LatchSNAV == 0)
                                        {
                                            m_SNAV = true;
                                            m_LatchSNAV = 1;
                                        }
                                    }
                                    else
                                        m_LatchSNAV = 0;

                                    // SCOM uses byte 5 value 2, between Soft12 (1) and Menu (4).
                                    if (m_BufferIn[5] == 2)
                                    {
                                        if (m_LatchSCOM == 0)
                                        {
                                            m_SCOM = true;
                                            m_LatchSCOM = 1;
                                        }
                                    }
                                    else
                                        m_LatchSCOM = 0;

                                    // No latch here: each accepted report with byte 6 equal to 64
                                    // raises m_SSynchro again, about once per 100 ms hold-off
                                    // while the button stays down.
                                    if (m_BufferIn[6] == 64)
                                        m_SSynchro = true;

                                    // S1 to S8 each take one bit value of byte 2, from 1 to 128.
                                    if (m_BufferIn[2] == 1)
                                    {
                                        if (m_LatchS1 == 0)
                                        {
                                            m_S1 = true;
                                            m_LatchS1 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS1 = 0;

                                    if (m_BufferIn[2] == 2)
                                    {
                                        if (m_LatchS2 == 0)
                                        {
                                            m_S2 = true;
                                            m_LatchS2 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS2 = 0;

                                    if (m_BufferIn[2] == 4)
                                    {
                                        if (m_LatchS3 == 0)
                                        {
                                            m_S3 = true;
                                            m_LatchS3 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS3 = 0;

                                    if (m_BufferIn[2] == 8)
                                    {
                                        if (m_LatchS4 == 0)
                                        {
                                            m_S4 = true;
                                            m_LatchS4 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS4 = 0;

                                    if (m_BufferIn[2] == 16)
                                    {
                                        if (m_LatchS5 == 0)
                                        {
                                            m_S5 = true;
                                            m_LatchS5 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS5 = 0;

                                    if (m_BufferIn[2] == 32)
                                    {
                                        if (m_LatchS6 == 0)
                                        {
                                            m_S6 = true;
                                            m_LatchS6 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS6 = 0;

                                    if (m_BufferIn[2] == 64)
                                    {
                                        if (m_LatchS7 == 0)
                                        {
                                            m_S7 = true;
                                            m_LatchS7 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS7 = 0;

                                    if (m_BufferIn[2] == 128)
                                    {
                                        if (m_LatchS8 == 0)
                                        {
                                            m_S8 = true;
                                            m_LatchS8 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS8 = 0;

                                    if (m_BufferIn[3] == 1)
                                    {
                                        if (m_LatchS9 == 0)
                                        {
                                            m_S9 = true;
                                            m_LatchS9 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS9 = 0;

                                    if (m_BufferIn[3] == 2)
                                    {
                                        if (m_LatchS10 == 0)
                                        {
                                            m_S10 = true;
                                            m_LatchS10 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS10 = 0;

                                    if (m_BufferIn[3] == 4)
                                    {
                                        if (m_LatchS11 == 0)
                                        {
                                            m_S11 = true;
                                            m_LatchS11 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS11 = 0;

                                    if (m_BufferIn[3] == 8)
                                    {
                                        if (m_LatchS12 == 0)
                                        {
                                            m_S12 = true;
                                            m_LatchS12 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS12 = 0;

                                    if (m_BufferIn[3] == 32)
                                    {
                                        if (m_LatchSoft1 == 0)
                                        {
                                            m_Soft1 = true;
                                            m_LatchSoft1 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft1 = 0;

                                    if (m_BufferIn[3] == 64)
                                    {
                                        if (m_LatchSoft2 == 0)
                                        {
                                            m_Soft2 = true;
                                            m_LatchSoft2 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft2 = 0;

                                    if (m_BufferIn[3] == 128)
                                    {
                                        if (m_LatchSoft3 == 0)
                                        {
                                            m_Soft3 = true;
                                            m_LatchSoft3 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft3 = 0;

                                    if (m_BufferIn[4] == 1)
                                    {
                                        if (m_LatchSoft4 == 0)
                                        {
                                            m_Soft4 = true;
                                            m_LatchSoft4 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft4 = 0;

                                    if (m_BufferIn[4] == 2)
                                    {
                                        if (m_LatchSoft5 == 0)
                                        {
                                            m_Soft5 = true;
                                            m_LatchSoft5 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft5 = 0;

                                    if (m_BufferIn[4] == 4)
                                    {
                                        if (m_LatchSoft6 == 0)
                                        {
                                            m_Soft6 = true;
                                            m_LatchSoft6 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft6 = 0;

                                    if (m_BufferIn[4] == 8)
                                    {
                                        if (m_LatchSoft7 == 0)
                                        {
                                            m_Soft7 = true;
                                            m_LatchSoft7 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft7 = 0;

                                    if (m_BufferIn[4] == 16)
                                    {
                                        if (m_LatchSoft8 == 0)
                                        {
                                            m_Soft8 = true;
                                            m_LatchSoft8 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft8 = 0;

                                    if (m_BufferIn[4] == 32)
                                    {
                                        if (m_LatchSoft9 == 0)
                                        {
                                            m_Soft9 = true;
                                            m_LatchSoft9 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft9 = 0;

                                    if (m_BufferIn[4] == 64)
                                    {
                                        if (m_LatchSoft10 == 0)
                                        {
                                            m_Soft10 = true;
                                            m_LatchSoft10 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft10 = 0;

                                    if (m_BufferIn[4] == 128)
                                    {
                                        if (m_LatchSoft11 == 0)
                                        {
                                            m_Soft11 = true;
                                            m_LatchSoft11 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft11 = 0;

                                    if (m_BufferIn[5] == 1)
                                    {
                                        if (m_LatchSoft12 == 0)
                                        {
                                            m_Soft12 = true;
                                            m_LatchSoft12 = 1;
                                        }
                                    }
                                    else
                                        m_LatchSoft12 = 0;

                                    if (m_BufferIn[5] == 4)
                                    {
                                        if (m_LatchS31 == 0)
                                        {
                                            m_S31 = true;
                                            m_LatchS31 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS31 = 0;

                                    if (m_BufferIn[5] == 8)
                                    {
                                        if (m_LatchS32 == 0)
                                        {
                                            m_S32 = true;
                                            m_LatchS32 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS32 = 0;

                                    if (m_BufferIn[5] == 16)
                                    {
                                        if (m_LatchS33 == 0)
                                        {
                                            m_S33 = true;
                                            m_LatchS33 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS33 = 0;

                                    if (m_BufferIn[5] == 32)
                                    {
                                        if (m_LatchS34 == 0)
                                        {
                                            m_S34 = true;
                                            m_LatchS34 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS34 = 0;

                                    if (m_BufferIn[5] == 64)
                                    {
                                        if (m_LatchS35 == 0)
                                        {
                                            m_S35 = true;
                                            m_LatchS35 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS35 = 0;

                                    if (m_BufferIn[5] == 128)
                                    {
                                        if (m_LatchS36 == 0)
                                        {
                                            m_S36 = true;
                                            m_LatchS36 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS36 = 0;

                                    // S45 is checked before S44, but the order does not matter
                                    // here because every check reads the buffer and touches only
                                    // its own flag and latch.
                                    if (m_BufferIn[6] == 16)
                                    {
                                        if (m_LatchS45 == 0)
                                        {
                                            m_S45 = true;
                                            m_LatchS45 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS45 = 0;

                                    if (m_BufferIn[6] == 8)
                                    {
                                        if (m_LatchS44 == 0)
                                        {
                                            m_S44 = true;
                                            m_LatchS44 = 1;
                                        }
                                    }
                                    else
                                        m_LatchS44 = 0;

                                    // Same unlatched pattern as m_SSynchro, using byte 6 value
                                    // 128.
                                    if (m_BufferIn[6] == 128)
                                        m_CVol = true;

                                    // Pan push is unlatched and raised on every accepted report
                                    // while byte 7 is 1. The directions below use byte 7 value 16
                                    // for W, 4 for N, 2 for E and 8 for S, each with a latch.
                                    if (m_BufferIn[7] == 1)
                                        m_Pan_Push = true;

                                    if (m_BufferIn[7] == 16)
                                    {
                                        if (m_LatchPanW == 0)
                                        {
                                            m_Pan_W = true;
                                            m_LatchPanW = 1;
                                        }
                                    }
                                    else
                                        m_LatchPanW = 0;

                                    if (m_BufferIn[7] == 4)
                                    {
                                        if (m_LatchPanN == 0)
                                        {
                                            m_Pan_N = true;
                                            m_LatchPanN = 1;
                                        }
                                    }
                                    else
                                        m_LatchPanN = 0;

                                    if (m_BufferIn[7] == 2)
                                    {
                                        if (m_LatchPanE == 0)
                                        {
                                            m_Pan_E = true;
                                            m_LatchPanE = 1;
                                        }
                                    }
                                    else
                                        m_LatchPanE = 0;

                                    if (m_BufferIn[7] == 8)
                                    {
                                        if (m_LatchPanS == 0)
                                        {
                                            m_Pan_S = true;
                                            m_LatchPanS = 1;
                                        }
                                    }
                                    else
                                        m_LatchPanS = 0;


                                    // Set only after every check, so the whole button report is
                                    // decoded before the hold-off starts.
                                    Processed = true;
                                    NbProcessed = 0; // Let's reset the reception counter for Processed states, to be sure time separates states       
                                }
                                break;
                            }

                        // Seven consecutive bytes, 2 to 8, go straight into the raw knob fields.
                        // Each value replaces the old one rather than adding to it, so the
                        // properties report the device's current byte, not a change since the last
                        // read.
                        case 1:
                            {
                                m_RS41A = m_BufferIn[2];
                                m_RS41B = m_BufferIn[3];
                                m_RS42A = m_BufferIn[4];
                                m_RS42B = m_BufferIn[5];
                                m_RS43A = m_BufferIn[6];
                                m_RS43B = m_BufferIn[7];
                                m_RS44A = m_BufferIn[8];
                                break;
                            }

                        // Reads bytes 2, 3, 4, 6 and 8; bytes 5, 7, 9 and 10 of this report are
                        // not used.
                        case 2:
                            {
                                m_RS44B = m_BufferIn[2];
                                m_RS45A = m_BufferIn[3];
                                m_RS45B = m_BufferIn[4];
                                m_RHdg = m_BufferIn[6];
                                m_RZoom = m_BufferIn[8];
                                break;
                            }
                    }

                }
                // The counter advances on every pass whether or not data arrived, so the hold-off
                // is measured in loop passes and therefore in elapsed time, not in reports
                // received.
                if (Processed)
                {
                    NbProcessed++;
                    if (NbProcessed == 10)
                        Processed = false;
                }

                // This sleep sets the poll rate; reports copied in more often than once per pass
                // overwrite one another before they are decoded.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Each pass sends three requests that differ only in byte 1, then pauses. It checks
        /// aborting only at the top, so after Halt one full round can still go out.
        /// </summary>
        private void PfdExecute()
        {
            // Bytes 2 to 8 are never written, so they stay 0 for every request sent.
            var buffer = new byte[9];

            while (aborting == false)
            {
                buffer[0] = 0;
                buffer[1] = 65; // 0x41
                // The first element is passed by reference, so the call receives a reference into
                // this array instead of a copy of one byte. The same array is reused for all three
                // requests.
                HIDDLLInterface.hidWriteEx(0xD59, m_Pid, ref buffer[0]); // 3417

                // Only byte 1 changes between writes; byte 0 keeps the 0 set at the top of the
                // pass.
                buffer[1] = 66; // 0x42
                HIDDLLInterface.hidWriteEx(0xD59, m_Pid, ref buffer[0]); // 3417

                buffer[1] = 67; // 0x43
                HIDDLLInterface.hidWriteEx(0xD59, m_Pid, ref buffer[0]); // 3417

                // With this pause and the time the three writes take, requests go out at most
                // about twenty rounds per second.
                Thread.Sleep(50);
            }
        }
    }
}
