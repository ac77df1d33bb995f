/*
 * Drives an audio-panel HID device from two threads that start in the constructor and run until
 * Halt. The request thread keeps writing the request reports 0x41 and 0x42, then an LED report
 * that Set_Led builds from the L-prefixed flags. The poll thread reads the 11-byte m_BufferIn,
 * which a caller fills through the BufferIn setter. It turns reply 0xC1 into the two R values and
 * reply 0xC2 into switch latches. Nothing here ever sets those latches back to false, so that is
 * left to whoever calls the S-prefixed setters.
 */
using System.Threading;

namespace DORNEVIK.G1000.XPControl
{
    /// <summary>
    /// Creating an instance starts device I/O at once, because the constructor launches both
    /// threads; Halt is the only way to end them.
    /// </summary>
    public class Audio
    {
        /// <summary>
        /// Optional message sink; while it is null, Log drops messages without error.
        /// </summary>
        public Logger logger;
        // Num Value
        private bool m_S23;
        private bool m_S22;
        private bool m_S21;
        private bool m_S20;
        private bool m_S17;
        private bool m_S16;
        private bool m_S15;
        private bool m_S14;
        private bool m_S11;
        private bool m_S10;
        private bool m_S9;
        private bool m_S8;
        private bool m_S5;
        private bool m_S4;
        private bool m_S3;
        /// <summary>
        /// Filled by the poller from byte 3 of a 0xC1 reply, while m_R1V below takes byte 2; both
        /// keep their last value until another 0xC1 reply is decoded.
        /// </summary>
        private byte m_R2V;
        private byte m_R1V;
        // Led values
        private bool m_D21;
        private bool m_D20;
        private bool m_D17;
        private bool m_D16;
        private bool m_D15;
        private bool m_D14;
        private bool m_D11;
        private bool m_D10;
        private bool m_D9;
        private bool m_D8;
        private bool m_D5;
        private bool m_D4;
        private bool m_D3;

        // Switch values
        private bool m_SMicCom1;
        /// <summary>
        /// Together with m_SMicCom1 above, these are switch latches: the poller sets one true on
        /// the poll where its code first appears in a 0xC2 reply.
        /// </summary>
        private bool m_SMicCom2;
        private bool m_SMicCom3;
        private bool m_SCom1;
        private bool m_SCom2;
        private bool m_SCom3;
        private bool m_SCom12;
        private bool m_STel;
        private bool m_SPA;
        private bool m_SSpkr;
        private bool m_SHiSense;
        private bool m_SMkr;
        private bool m_SDME;
        private bool m_SNav1;
        private bool m_SNav2;
        private bool m_SADF;
        private bool m_SAux;
        private bool m_SManSQ;
        private bool m_SPlay;
        private bool m_SPilot;
        private bool m_SCoPlt;

        //Led
        private bool m_LNav2;
        /// <summary>
        /// LED requests written by a caller and read by the request thread, which packs each into
        /// one bit of report 0x01 on every pass of Request_Execute.
        /// </summary>
        private bool m_LNav1;
        private bool m_LCom2;
        private bool m_LCom1;
        private bool m_LDME;
        private bool m_LMkr;
        private bool m_LC2Mic;
        private bool m_LC1Mic;
        private bool m_LC3Mic;
        private bool m_LCom12;
        private bool m_LTel;
        private bool m_LPA;
        private bool m_LSpkr;
        private bool m_LHiSense;
        private bool m_LADF;
        private bool m_LAux;
        private bool m_LManSQ;
        private bool m_LPlay;
        private bool m_LPilot;
        private bool m_LCoPlt;
        private bool m_LCom3;

        /// <summary>
        /// Device identifiers passed to every hidWriteEx call in this class.
        /// </summary>
        private const int PID = 0x2B0;
        private const int VID = 0xD59;
        /// <summary>
        /// Last report handed in through BufferIn: index 1 holds the reply code the poller switches
        /// on, and indexes 2 to 5 hold the payload. It is written from the caller's thread and read
        /// by the poll thread.
        /// </summary>
        private byte[] m_BufferIn = new byte[11];
        private Thread thRecep;
        private Thread thRequest;
        /// <summary>
        /// Set by Halt and tested at the top of both thread loops; once it is true, neither loop
        /// starts another pass.
        /// </summary>
        private bool aborting = false;
        /// <summary>
        /// Latched true by the poller when byte 5 of a 0xC2 reply is 0x08; it is read and cleared
        /// through DisplayBackup.
        /// </summary>
        private bool m_DisplayBackup;

        private void Log(string message)
        {
            if (logger != null)
            {
                logger(message);
            }
        }

        /// <summary>
        /// Write-only LED requests: each setter only stores the flag, and the device sees it when
        /// Set_Led next runs on the request thread.
        /// </summary>
        public bool LC1Mic
        {
            set
            {
                m_LC1Mic = value;
            }
        }
        public bool LC2Mic
        {
            set
            {
                m_LC2Mic = value;
            }
        }
        public bool LC3Mic
        {
            set
            {
                m_LC3Mic = value;
            }
        }
        public bool LCom12
        {
            set
            {
                m_LCom12 = value;
            }
        }
        public bool LTel
        {
            set
            {
                m_LTel = value;
            }
        }
        public bool LPA
        {
            set
            {
                m_LPA = value;
            }
        }
        public bool LSpkr
        {
            set
            {
                m_LSpkr = value;
            }
        }
        public bool LHiSense
        {
            set
            {
                m_LHiSense = value;
            }
        }
        public bool LADF
        {
            set
            {
                m_LADF = value;
            }
        }
        public bool LAux
        {
            set
            {
                m_LAux = value;
            }
        }
        public bool LManSQ
        {
            set
            {
                m_LManSQ = value;
            }
        }
        public bool LPlay
        {
            set
            {
                m_LPlay = value;
            }
        }
        public bool LPilot
        {
            set
            {
                m_LPilot = value;
            }
        }
        public bool LCoPlt
        {
            set
            {
                m_LCoPlt = value;
            }
        }
        public bool LCom3
        {
            set
            {
                m_LCom3 = value;
            }
        }

        /// <summary>
        /// Switch latches with a getter for reading and a setter so a caller can reset them;
        /// setting one true by hand looks to a reader exactly like a press.
        /// </summary>
        public bool SMicCom3
        {
            get
            {
                return m_SMicCom3;
            }
            set
            {
                m_SMicCom3 = value;
            }
        }

        public bool SCom3
        {
            get
            {
                return m_SCom3;
            }
            set
            {
                m_SCom3 = value;
            }
        }
        public bool SCom12
        {
            get
            {
                return m_SCom12;
            }
            set
            {
                m_SCom12 = value;
            }
        }
        public bool STel
        {
            get
            {
                return m_STel;
            }
            set
            {
                m_STel = value;
            }
        }
        public bool SPA
        {
            get
            {
                return m_SPA;
            }
            set
            {
                m_SPA = value;
            }
        }
        public bool SSpkr
        {
            get
            {
                return m_SSpkr;
            }
            set
            {
                m_SSpkr = value;
            }
        }
        public bool SHiSense
        {
            get
            {
                return m_SHiSense;
            }
            set
            {
                m_SHiSense = value;
            }
        }
        public bool SAux
        {
            get
            {
                return m_SAux;
            }
            set
            {
                m_SAux = value;
            }
        }
        public bool SManSQ
        {
            get
            {
                return m_SManSQ;
            }
            set
            {
                m_SManSQ = value;
            }
        }
        public bool SPlay
        {
            get
            {
                return m_SPlay;
            }
            set
            {
                m_SPlay = value;
            }
        }
        public bool SPilot
        {
            get
            {
                return m_SPilot;
            }
            set
            {
                m_SPilot = value;
            }
        }
        public bool SCoPlt
        {
            get
            {
                return m_SCoPlt;
            }
            set
            {
                m_SCoPlt = value;
            }
        }
        public bool D3
        {
            set
            {
                m_D3 = value;
            }
        }
        public bool D4
        {
            set
            {
                m_D4 = value;
            }
        }
        public bool D5
        {
            set
            {
                m_D5 = value;
            }
        }
        /// <summary>
        /// LMkr and LDME map to bits 0x20 and 0x40 of byte 3 in the LED report.
        /// </summary>
        public bool LMkr
        {
            set
            {
                m_LMkr = value;
            }
        }
        public bool LDME
        {
            set
            {
                m_LDME = value;
            }
        }
        public bool D8
        {
            set
            {
                m_D8 = value;
            }
        }
        public bool D9
        {
            set
            {
                m_D9 = value;
            }
        }
        public bool D10
        {
            set
            {
                m_D10 = value;
            }
        }
        public bool D11
        {
            set
            {
                m_D11 = value;
            }
        }
        /// <summary>
        /// LCom1 sets bit 0x08 of byte 3, while LCom2 below sets bit 0x10 of byte 4.
        /// </summary>
        public bool LCom1
        {
            set
            {
                m_LCom1 = value;
            }
        }
        public bool LCom2
        {
            set
            {
                m_LCom2 = value;
            }
        }
        public bool D14
        {
            set
            {
                m_D14 = value;
            }
        }
        public bool D15
        {
            set
            {
                m_D15 = value;
            }
        }
        public bool D16
        {
            set
            {
                m_D16 = value;
            }
        }
        public bool D17
        {
            set
            {
                m_D17 = value;
            }
        }
        /// <summary>
        /// LNav1 sets bit 0x04 and LNav2 sets bit 0x02 of byte 4 in the LED report.
        /// </summary>
        public bool LNav1
        {
            set
            {
                m_LNav1 = value;
            }
        }
        public bool LNav2
        {
            set
            {
                m_LNav2 = value;
            }
        }
        public bool D20
        {
            set
            {
                m_D20 = value;
            }
        }
        public bool D21
        {
            set
            {
                m_D21 = value;
            }
        }

        /// <summary>
        /// Read-only; gives byte 2 of the most recent 0xC1 reply the poller decoded, or 0 before
        /// any has arrived.
        /// </summary>
        public byte R1V
        {
            get
            {
                return m_R1V;
            }
        }
        public byte R2V
        {
            get
            {
                return m_R2V;
            }
        }
        /// <summary>
        /// Latched when byte 2 of a 0xC2 reply equals 1; SMicCom2 below latches when byte 2 equals
        /// 2.
        /// </summary>
        public bool SMicCom1
        {
            get
            {
                return m_SMicCom1;
            }
            set
            {
                m_SMicCom1 = value;
            }
        }
        public bool SMicCom2
        {
            get
            {
                return m_SMicCom2;
            }
            set
            {
                m_SMicCom2 = value;
            }
        }
        public bool S3
        {
            get
            {
                return m_S3;
            }
        }
        public bool S4
        {
            get
            {
                return m_S4;
            }
        }
        public bool S5
        {
            get
            {
                return m_S5;
            }
        }

        /// <summary>
        /// Latched when byte 2 equals 0x20; SDME latches on byte 3 equal to 1, and SADF on byte 3
        /// equal to 2, the latter only while byte 5 is not 1.
        /// </summary>
        public bool SMkr
        {
            get
            {
                return m_SMkr;
            }
            set
            {
                m_SMkr = value;
            }
        }
        public bool SDME
        {
            get
            {
                return m_SDME;
            }
            set
            {
                m_SDME = value;
            }
        }
        public bool SADF
        {
            get
            {
                return m_SADF;
            }
            set
            {
                m_SADF = value;
            }
        }
        public bool S8
        {
            get
            {
                return m_S8;
            }
        }
        public bool S9
        {
            get
            {
                return m_S9;
            }
        }
        public bool S10
        {
            get
            {
                return m_S10;
            }
        }
        public bool S11
        {
            get
            {
                return m_S11;
            }
        }
        /// <summary>
        /// SCom1 latches on byte 3 equal to 0x20, and SCom2 on byte 4 equal to 1.
        /// </summary>
        public bool SCom1
        {
            get
            {
                return m_SCom1;
            }
            set
            {
                m_SCom1 = value;
            }
        }
        public bool SCom2
        {
            get
            {
                return m_SCom2;
            }
            set
            {
                m_SCom2 = value;
            }
        }
        public bool S14
        {
            get
            {
                return m_S14;
            }
        }
        public bool S15
        {
            get
            {
                return m_S15;
            }
        }
        public bool S16
        {
            get
            {
                return m_S16;
            }
        }
        public bool S17
        {
            get
            {
                return m_S17;
            }
        }
        /// <summary>
        /// SNav1 latches on byte 4 equal to 0x20, and SNav2 on byte 5 equal to 1.
        /// </summary>
        public bool SNav1
        {
            get
            {
                return m_SNav1;
            }
            set
            {
                m_SNav1 = value;
            }
        }
        public bool SNav2
        {
            get
            {
                return m_SNav2;
            }
            set
            {
                m_SNav2 = value;
            }
        }
        public bool S20
        {
            get
            {
                return m_S20;
            }
        }
        public bool S21
        {
            get
            {
                return m_S21;
            }
        }
        public bool S22
        {
            get
            {
                return m_S22;
            }
        }
        public bool S23
        {
            get
            {
                return m_S23;
            }
        }

        public bool DisplayBackup
        {
            get
            {
                return m_DisplayBackup;
            }
            set
            {
                m_DisplayBackup = value;
            }
        }

        /// <summary>
        /// Copies the given report into m_BufferIn byte by byte instead of keeping the caller's
        /// array, so the caller may reuse its buffer. Bytes past value.Length keep the previous
        /// report's values. The array must hold 1 to 11 bytes: a longer one throws
        /// IndexOutOfRangeException partway through the copy, and an empty one makes MaxIndex wrap
        /// to 255, so value[0] throws.
        /// </summary>
        public byte[] BufferIn
        {
            set
            {
                byte MaxIndex = (byte)(value.Length - 1);
                for (byte i = 0; i <= MaxIndex; i++)
                    m_BufferIn[i] = value[i];
            }
        }

        /// <summary>
        /// Starts the request thread before the poll thread. Both are foreground threads by
        /// default, so the process keeps running until Halt is called.
        /// </summary>
        public Audio()
        {
            thRequest = new Thread(this.Request_Execute);
            thRequest.Start();

            thRecep = new Thread(this.Recep_Execute);
            thRecep.Start();
        }

        /// <summary>
        /// Only raises the flag and returns at once without waiting, so a thread may still finish
        /// its current pass, including a HID write, after Halt returns. The constructor is the only
        /// place that creates the threads, so a halted instance cannot be restarted.
        /// </summary>
        public void Halt()
        {
            aborting = true;
        }

        /// <summary>
        /// Each pass sends request 0x41, waits 10 ms, sends request 0x42, writes the LED report
        /// through Set_Led, then waits another 10 ms. The device therefore gets both requests and
        /// fresh LED state about every 20 ms plus write time.
        /// </summary>
        private void Request_Execute()
        {
            while (!aborting)
            {
                // A new 9-byte report is made on each pass; bytes 2 to 8 stay zero, and only the
                // code in byte 1 changes.
                byte[] buffer = new byte[9];

                buffer[0] = 0;
                buffer[1] = 0x41;

                // The same array is reused for the second request, so byte 1 must be overwritten
                // before the next write.
                HIDDLLInterface.hidWriteEx(VID, PID, ref buffer[0]);
                Thread.Sleep(10);

                buffer[0] = 0;
                buffer[1] = 0x42;

                HIDDLLInterface.hidWriteEx(VID, PID, ref buffer[0]);

                Set_Led();
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Polls instead of blocking: every 10 ms it re-reads m_BufferIn whether or not a new
        /// report has arrived, so one report is decoded again and again until BufferIn replaces it.
        /// The local byte flags make this safe for switches: each remembers whether its code
        /// matched on the previous poll, and a latch is set only when that changes from no match to
        /// match. Example: byte 2 reads 1, 1, 1, 0, 1 on five polls; m_SMicCom1 is set on the first
        /// and fifth polls only.
        /// </summary>
        private void Recep_Execute()
        {
            // Edge memories, each 0 or 1 and private to this thread; they start at 0, so a code
            // already present on the first poll counts as a press.
            byte SMicCom1 = 0;
            byte SMicCom2 = 0;
            byte SCom1 = 0;
            byte SCom2 = 0;
            byte SMkr = 0;
            byte SDme = 0;
            byte sNav1 = 0;
            byte SNav2 = 0;
            byte SDisplayBackup = 0;
            byte SADF = 0;
            byte SMicCom3 = 0;
            byte SCom3 = 0;
            byte SCom12 = 0;
            byte STel = 0;
            byte SPA = 0;
            byte SSpkr = 0;
            byte SHiSense = 0;
            byte SAux = 0;
            byte SManSQ = 0;
            byte SPlay = 0;
            byte SPilot = 0;
            byte SCoPlt = 0;
            while (!aborting)
            {

                // Any other code in byte 1, including the initial 0, is ignored, and the loop just
                // sleeps.
                switch (m_BufferIn[1])
                {
                    // The two R values are copied on every poll that sees 0xC1, not only when they
                    // change.
                    case 0xC1:
                        m_R1V = m_BufferIn[2];
                        m_R2V = m_BufferIn[3];
                        break;
                    // Each check below uses equality, not a bit mask, so a switch latches only
                    // when its value is the whole byte. Example: byte 2 = 0x21 latches neither
                    // SMkr (0x20) nor SMicCom1 (1).
                    case 0xC2:
                        if (m_BufferIn[2] == 1)
                        {
                            // Latch only on the first matching poll; the else branch re-arms the
                            // memory once the byte changes.
                            if (SMicCom1 == 0)
                            {
                                m_SMicCom1 = true;
                                SMicCom1 = 1;
                            }
                        }
                        else
                        {
                            SMicCom1 = 0;
                        }
                        if (m_BufferIn[2] == 2)
                        {
                            if (SMicCom2 == 0)
                            {
                                m_SMicCom2 = true;
                                SMicCom2 = 1;
                            }
                        }
                        else
                        {
                            SMicCom2 = 0;
                        }

                        if (m_BufferIn[3] == 0x20)
                        {
                            if (SCom1 == 0)
                            {
                                m_SCom1 = true;
                                SCom1 = 1;
                            }
                        }
                        else
                        {
                            SCom1 = 0;
                        }

                        if (m_BufferIn[4] == 1)
                        {
                            if (SCom2 == 0)
                            {
                                m_SCom2 = true;
                                SCom2 = 1;
                            }
                        }
                        else
                        {
                            SCom2 = 0;
                        }

                        if (m_BufferIn[2] == 0x20)
                        {
                            if (SMkr == 0)
                            {
                                m_SMkr = true;
                                SMkr = 1;
                            }
                        }
                        else
                        {
                            SMkr = 0;
                        }

                        if (m_BufferIn[3] == 0x1)
                        {
                            if (SDme == 0)
                            {
                                m_SDME = true;
                                SDme = 1;
                            }
                        }
                        else
                        {
                            SDme = 0;
                        }

                        if (m_BufferIn[4] == 0x20)
                        {
                            if (sNav1 == 0)
                            {
                                m_SNav1 = true;
                                sNav1 = 1;
                            }
                        }
                        else
                        {
                            sNav1 = 0;
                        }

                        // When byte 5 is 1, every check inside the else branch is skipped: their
                        // latches are not set, and their edge memories keep their previous values
                        // for that poll.
                        if (m_BufferIn[5] == 0x1)
                        {
                            if (SNav2 == 0)
                            {
                                m_SNav2 = true;
                                SNav2 = 1;
                            }
                        }
                        else
                        {
                            SNav2 = 0;

                            // Byte 5 equal to 0x08 is the DisplayBackup code; reaching this check
                            // already means byte 5 is not 1.
                            if (m_BufferIn[5] == 0x8)
                            {
                                if (SDisplayBackup == 0)
                                {
                                    m_DisplayBackup = true;
                                    SDisplayBackup = 1;
                                }
                            }
                            else
                            {
                                SDisplayBackup = 0;
                            }

                            if (m_BufferIn[3] == 0x2)
                            {
                                if (SADF == 0)
                                {
                                    m_SADF = true;
                                    SADF = 1;
                                }
                            }
                            else
                            {
                                SADF = 0;
                            }

                            if (m_BufferIn[2] == 0x4)
                            {
                                if (SMicCom3 == 0)
                                {
                                    m_SMicCom3 = true;
                                    SMicCom3 = 1;
                                }
                            }
                            else
                            {
                                SMicCom3 = 0;
                            }

                            if (m_BufferIn[4] == 0x2)
                            {
                                if (SCom3 == 0)
                                {
                                    m_SCom3 = true;
                                    SCom3 = 1;
                                }
                            }
                            else
                            {
                                SCom3 = 0;
                            }

                            // Byte 2 is shared by six switches: 1, 2, 4, 8, 0x10 and 0x20 latch
                            // SMicCom1, SMicCom2, SMicCom3, SCom12, SPA and SMkr in turn.
                            if (m_BufferIn[2] == 0x8)
                            {
                                if (SCom12 == 0)
                                {
                                    m_SCom12 = true;
                                    SCom12 = 1;
                                }
                            }
                            else
                            {
                                SCom12 = 0;
                            }

                            if (m_BufferIn[4] == 0x4)
                            {
                                if (STel == 0)
                                {
                                    m_STel = true;
                                    STel = 1;
                                }
                            }
                            else
                            {
                                STel = 0;
                            }

                            if (m_BufferIn[2] == 0x10)
                            {
                                if (SPA == 0)
                                {
                                    m_SPA = true;
                                    SPA = 1;
                                }
                            }
                            else
                            {
                                SPA = 0;
                            }

                            if (m_BufferIn[4] == 0x8)
                            {
                                if (SSpkr == 0)
                                {
                                    m_SSpkr = true;
                                    SSpkr = 1;
                                }
                            }
                            else
                            {
                                SSpkr = 0;
                            }

                            // Byte 4 codes: 1 SCom2, 2 SCom3, 4 STel, 8 SSpkr, 0x10 SHiSense and
                            // 0x20 SNav1.
                            if (m_BufferIn[4] == 0x10)
                            {
                                if (SHiSense == 0)
                                {
                                    m_SHiSense = true;
                                    SHiSense = 1;
                                }
                            }
                            else
                            {
                                SHiSense = 0;
                            }

                            // Byte 3 codes: 1 SDME, 2 SADF, 4 SAux, 8 SManSQ, 0x10 SPilot and 0x20
                            // SCom1.
                            if (m_BufferIn[3] == 0x4)
                            {
                                if (SAux == 0)
                                {
                                    m_SAux = true;
                                    SAux = 1;
                                }
                            }
                            else
                            {
                                SAux = 0;
                            }

                            if (m_BufferIn[3] == 0x8)
                            {
                                if (SManSQ == 0)
                                {
                                    m_SManSQ = true;
                                    SManSQ = 1;
                                }
                            }
                            else
                            {
                                SManSQ = 0;
                            }

                            // Byte 5 codes: 1 SNav2, 2 SPlay, 4 SCoPlt and 8 DisplayBackup. The
                            // last three can match only when byte 5 is not 1, so the nesting never
                            // hides them.
                            if (m_BufferIn[5] == 0x2)
                            {
                                if (SPlay == 0)
                                {
                                    m_SPlay = true;
                                    SPlay = 1;
                                }
                            }
                            else
                            {
                                SPlay = 0;
                            }

                            if (m_BufferIn[3] == 0x10)
                            {
                                if (SPilot == 0)
                                {
                                    m_SPilot = true;
                                    SPilot = 1;
                                }
                            }
                            else
                            {
                                SPilot = 0;
                            }

                            if (m_BufferIn[5] == 0x4)
                            {
                                if (SCoPlt == 0)
                                {
                                    m_SCoPlt = true;
                                    SCoPlt = 1;
                                }
                            }
                            else
                            {
                                SCoPlt = 0;
                            }
                        }
                        break;
                }
                // Pause between polls. A report that BufferIn writes and then replaces within one
                // 10 ms window is never decoded.
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Rebuilds the whole LED state from the flags on each call instead of sending changes, so
        /// clearing a flag darkens its LED on the next pass. The report code 0x01 sits in byte 1,
        /// bytes 2 to 4 carry one bit per LED, and bytes 5 to 8 stay zero.
        /// </summary>
        private void Set_Led()
        {
            byte[] buffer = new byte[9];

            buffer[0] = 0;
            buffer[1] = 0x1;
            // Bit 0x80 of byte 2 is set in every report whatever the flags are. The mic, Com12 and
            // CoPlt flags add 0x08, 0x02, 0x04, 0x01 and 0x10. Example: LC1Mic and LCom12 set give
            // 0x80 | 0x08 | 0x01 = 0x89.
            buffer[2] = 0x80;
            if (m_LC1Mic)
            {
                buffer[2] = (byte)(buffer[2] | 0x8);
            }
            if (m_LC2Mic)
            {
                buffer[2] = (byte)(buffer[2] | 0x2);
            }
            if (m_LC3Mic)
            {
                buffer[2] = (byte)(buffer[2] | 0x4);
            }
            if (m_LCom12)
            {
                buffer[2] = (byte)(buffer[2] | 0x1);
            }
            if (m_LCoPlt)
            {
                buffer[2] = (byte)(buffer[2] | 0x10);
            }
            // Byte 3 packs Aux 0x01, ManSQ 0x02, Pilot 0x04, Com1 0x08, PA 0x10, Mkr 0x20, DME
            // 0x40 and ADF 0x80, so all eight bits are used.
            buffer[3] = 0;
            if (m_LMkr)
            {
                buffer[3] = (byte)(buffer[3] | (1 << 5));
            }
            if (m_LDME)
            {
                buffer[3] = (byte)(buffer[3] | (1 << 6));
            }
            if (m_LCom1)
            {
                buffer[3] = (byte)(buffer[3] | 0x8);
            }
            if (m_LAux)
            {
                buffer[3] = (byte)(buffer[3] | 0x1);
            }
            if (m_LManSQ)
            {
                buffer[3] = (byte)(buffer[3] | 0x2);
            }
            if (m_LPilot)
            {
                buffer[3] = (byte)(buffer[3] | 0x4);
            }
            if (m_LPA)
            {
                buffer[3] = (byte)(buffer[3] | 0x10);
            }
            if (m_LADF)
            {
                buffer[3] = (byte)(buffer[3] | (1 << 7));
            }
            // Byte 4 packs HiSense 0x01, Nav2 0x02, Nav1 0x04, Play 0x08, Com2 0x10, Tel 0x20,
            // Com3 0x40 and Spkr 0x80. Example: LNav1 and LSpkr set give 0x04 | 0x80 = 0x84.
            buffer[4] = 0;
            if (m_LCom2)
            {
                buffer[4] = (byte)(buffer[4] | 0x10);
            }
            if (m_LNav1)
            {
                buffer[4] = (byte)(buffer[4] | 0x4);
            }
            if (m_LNav2)
            {
                buffer[4] = (byte)(buffer[4] | 0x2);
            }
            if (m_LHiSense)
            {
                buffer[4] = (byte)(buffer[4] | 0x1);
            }
            if (m_LPlay)
            {
                buffer[4] = (byte)(buffer[4] | 0x8);
            }
            if (m_LTel)
            {
                buffer[4] = (byte)(buffer[4] | (1 << 5));
            }
            if (m_LCom3)
            {
                buffer[4] = (byte)(buffer[4] | (1 << 6));
            }
            if (m_LSpkr)
            {
                buffer[4] = (byte)(buffer[4] | (1 << 7));
            }
            // Called only from Request_Execute right after request 0x42, so LED writes follow that
            // thread's 20 ms cycle.
            HIDDLLInterface.hidWriteEx(VID, PID, ref buffer[0]);
        }
    }
}
