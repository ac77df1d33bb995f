/*
 * Drives one two-servo gauge over HID from its own background thread. The constructor starts
 * Thread_Execute at once. That thread sends an opening report, waits, checks the two function
 * codes, looks up their names in gaugelist.txt and posts WM_GAUGE_STARTED to the main window. It
 * then polls frmMain.TabVal about every 20 ms and sends a servo a position report only when its
 * rounded value changes. It zeroes a servo after 100 passes with no change. StopGauge sets a flag
 * that ends the loop after the current pass.
 */
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DORNEVIK.G1000.XPControl
{
    public class Gauge
    {
        public Logger logger = null;

        /// <summary>
        /// Posted to MainWindowHandle only after Build_A_name has run, so Gauge_Name and Gauge_Func
        /// are already set when the window receives it.
        /// </summary>
        private const int WM_GAUGE_STARTED = 32969;

        public int PID; // PID du Gauge
        public int Func1; // Fonction 1 du Gauge
        public int Func2; // Fonction 2 du Gauge
        public Thread thGauge; // Thread du gauge
        public string Gauge_Name; // Nom du gauge  sous la forme "GAUGE.."
        public string Gauge_Func; // Fonctions attribuées au gauge
        public short[] calibration;
        public int DevHandle; // Handle du device
        public char LightRegulator; // Vitesse de variation suivant la luminosité
        private bool aborting; // Demande d'arret du gauge

        private IntPtr MainWindowHandle;

        /// <summary>
        /// Eight-byte report reused for every write: byte 2 selects the command or servo, and bytes
        /// 3 and 4 carry a big-endian value.
        /// </summary>
        private byte[] buffer;

        [DllImport("user32", EntryPoint = "PostMessageA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = false)]
        public static extern int PostMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        // Diagnostic
        private void Log(string message)
        {
            // Messages are dropped when no logger is attached.
            if (logger != null)
            {
                logger(message);
            }
        }

        // Octets de poids fort et faible
        public static void ToBigEndian(short Source, ref byte b1, ref byte b2)
        {
            // The shift floors the quotient, so 1000 gives b1=3 (1000/256=3.9) and b2=232
            // (1000-768).
            b1 = (byte)((Source >> 8) & 0xFF);
            // b1 lands in buffer[3] and b2 in buffer[4], so the high byte is sent first; -1 gives
            // 255 and 255.
            b2 = (byte)(Source & 0xFF);
        }

        // Construit le nom A du gauge
        public void Build_A_name()
        {
            string name1, name2;

            StreamReader listFile;

            // Recherche des noms associés aux fonctions A du gauge

            if (!File.Exists("gaugelist.txt"))
            {
                // Shows a warning and leaves the names unset; the gauge still runs.
                Interaction.MsgBox("Gauge list file not found.\n\rCheck your calibration.", MsgBoxStyle.Critical, "Cannot continue !");
                return;
            }

            name1 = "Not used";
            name2 = "Not used";
            listFile = new StreamReader("gaugelist.txt");
            try
            {
                string lignestring = listFile.ReadLine();
                while (lignestring is not null)
                {
                    // Lines starting with ";" are skipped. A line with no ";" makes Substring
                    // throw, and the empty catch skips that line too.
                    if (lignestring.IndexOf(";") != 0)
                    {
                        try
                        {
                            // Val reads the leading number, so "12;Airspeed" gives 12, and with
                            // Func1 = 12 name1 becomes "Airspeed". If a code appears on two lines,
                            // the later line wins.
                            int f = (int)Math.Round(Conversion.Val(lignestring.Substring(0, lignestring.IndexOf(";"))));
                            if (Func1 == f)
                            {
                                name1 = lignestring.Substring(lignestring.IndexOf(";") + 1);
                            }

                            if (Func2 == f)
                            {
                                name2 = lignestring.Substring(lignestring.IndexOf(";") + 1);
                            }
                        }
                        catch
                        {
                        }
                    }

                    lignestring = listFile.ReadLine();
                }
            }
            finally
            {
                if (listFile is not null)
                    listFile.Close();
            }

            // PID is offset by 512 and printed with two digits, so PID 515 gives "TRC GAUGE 03".
            Gauge_Name = "TRC GAUGE " + (PID - 512).ToString("00");
            // The second function's name is listed first.
            Gauge_Func = name2 + " and " + name1;
        }

        // Boucle
        public void Thread_Execute()
        {
            Log("Thread_Exec()");
            const byte Amax = 100;
            byte flag1 = 0;
            byte flag2 = 0;
            // 32000 acts as the previous value, so the first reading sends a report unless it is
            // exactly 32000.
            short oldzr1 = 32000;
            short oldzr2 = 32000;
            // This opening report and the pause come before any check, so Func1 and Func2 are read
            // only after the 500 ms wait, not when the constructor runs.
            buffer[0] = 0;
            buffer[1] = 2;
            buffer[2] = 0x44;
            buffer[3] = 3;
            HIDDLLInterface.hidWriteEx(0xD51, PID, ref buffer[0]);
            Thread.Sleep(500);
            // Both codes index frmMain.TabVal. If either is outside 0..700, the loop is never
            // entered and the thread ends here.
            if (Func1 < 0 | Func1 > 700 | (Func2 < 0 | Func2 > 700))
            {
                Interaction.MsgBox("Problem with function code(s) of gauge " + (PID - 512).ToString(), MsgBoxStyle.Exclamation);
                Log("StopGauge()");
                StopGauge();
            }
            else
            {
                Log("Start Processing");
                Build_A_name();
                // Also posted when the list file is missing, in which case both names keep their
                // empty constructor values.
                PostMessage(MainWindowHandle, WM_GAUGE_STARTED, 0, 0);
                while (!aborting)
                {
                    try
                    {
                        // The checked cast throws on values outside the short range. The catch
                        // below then skips the rest of the iteration and sleeps.
                        short zr1 = checked((short)Math.Round(frmMain.TabVal[Func1]));
                        if (zr1 != oldzr1)
                        {
                            oldzr1 = zr1;
                            flag1 = 0;
                            buffer[0] = 0;
                            buffer[1] = 2;
                            buffer[5] = 3;
                            ToBigEndian(zr1, ref buffer[3], ref buffer[4]);
                            // Byte 2 is 6 for the Func1 report and 7 for the Func2 report.
                            // Stop_Servo writes the servo number, 1 or 2, there instead.
                            buffer[2] = 6;
                            HIDDLLInterface.hidWriteEx(0xD51, PID, ref buffer[0]);
                        }
                        else
                        {
                            // Counts iterations with no change since the last change. At 100
                            // counts (about 2 s at 20 ms per pass) the servo is zeroed.
                            flag1++;
                            // The counter restarts at 0 after each stop, so the byte never
                            // overflows, and a still servo is zeroed again every 100 passes.
                            if (flag1 == Amax)
                            {
                                Stop_Servo(1);
                                flag1 = 0;
                            }
                        }

                        // Same steps as for Func1, tracked separately through oldzr2 and flag2.
                        short zr2 = checked((short)Math.Round(frmMain.TabVal[Func2]));
                        if (zr2 != oldzr2)
                        {
                            oldzr2 = zr2;
                            flag2 = 0;
                            buffer[0] = 0;
                            buffer[1] = 2;
                            buffer[5] = 3;
                            ToBigEndian(zr2, ref buffer[3], ref buffer[4]);
                            buffer[2] = 7;
                            HIDDLLInterface.hidWriteEx(0xD51, PID, ref buffer[0]);
                        }
                        else
                        {
                            flag2++;
                            if (flag2 == Amax)
                            {
                                Stop_Servo(2);
                                flag2 = 0;
                            }
                        }

                        Thread.Sleep(20);
                    }

                    // Problem en chemin
                    catch
                    {
                        Log("Failed Processing");
                        // The pause keeps a read that keeps failing from spinning the thread at
                        // full speed.
                        Thread.Sleep(20);
                    }
                }
            }
        }

        /// <summary>
        /// The worker thread starts before the constructor returns, so Func1 and Func2 are 0 until
        /// the caller assigns them.
        /// </summary>
        public Gauge(int gPID, IntPtr MainHandle, int devicehandle)
        {

            // Constructeur
            Gauge_Name = "";
            Gauge_Func = "";
            calibration = new short[16];
            aborting = false;
            buffer = new byte[8];
            PID = gPID;
            DevHandle = devicehandle;
            Func1 = 0;
            Func2 = 0;
            MainWindowHandle = MainHandle;
            LightRegulator = '0';
            thGauge = new Thread(Thread_Execute);
            thGauge.Name = "Gauge " + PID.ToString();
            thGauge.Start();
        }

        ~Gauge()
        {
            thGauge.Abort();
        }

        public void StopGauge()
        {
            // The flag is checked only at the top of each pass, so the pass in progress, up to one
            // 20 ms sleep, finishes before the thread exits.
            aborting = true;
        }

        // Positionne le servo sur 0
        private void Stop_Servo(byte Servo)
        {
            // Sends position 0 with byte 2 set to the servo number. The loop calls it with 1 for
            // Func1's servo and 2 for Func2's.
            buffer[0] = 0;
            buffer[1] = 2;
            buffer[5] = 3;
            buffer[2] = Servo;
            buffer[3] = 0;
            buffer[4] = 0;
            HIDDLLInterface.hidWriteEx(0xD51, PID, ref buffer[0]);
        }
    }
}
