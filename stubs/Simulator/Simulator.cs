// Stand-in for the flight simulator and its plugin's line protocol, a host program that is not on
// this machine. It listens on 127.0.0.1:5040, greets each connection with "EXTPLANE 1", prints
// every line the program sends ("sub ...", "set ...", "cmd once ...") and sends every line typed
// on its standard input to the program as it is, e.g. "ui sim/cockpit/electrical/battery_on 1".
// It serves one connection at a time and takes a new one after the program drops. Tests play the
// simulator with the same class.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public class Simulator : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Action<string> received;
        private TcpClient client;
        private StreamWriter writer;

        /// <summary>
        /// Starts listening; received is called with each line the program sends.
        /// </summary>
        public Simulator(int port, Action<string> received)
        {
            this.received = received;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    var reader = new StreamReader(c.GetStream());
                    lock (this)
                    {
                        client = c;
                        writer = new StreamWriter(c.GetStream()) { NewLine = "\n", AutoFlush = true };
                    }
                    Send("EXTPLANE 1");
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            received(line);
                    }
                    catch (IOException)
                    {
                    }
                    Drop();
                }
            }
            catch (Exception e) when (e is SocketException || e is InvalidOperationException)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Sends one line to the connected program; nothing when none is connected.
        /// </summary>
        public void Send(string line)
        {
            lock (this)
            {
                try
                {
                    writer?.WriteLine(line);
                }
                catch (IOException)
                {
                    // The program has gone; Serve takes the next connection.
                }
            }
        }

        /// <summary>
        /// Closes the current connection, as a simulator that goes away does.
        /// </summary>
        public void Drop()
        {
            lock (this)
            {
                client?.Close();
                client = null;
                writer = null;
            }
        }

        public void Dispose()
        {
            listener.Stop();
            Drop();
        }

        public static void Main()
        {
            using (var simulator = new Simulator(5040, Console.WriteLine))
            {
                Console.WriteLine("Listening on 127.0.0.1:5040; type lines to send them.");
                string line;
                while ((line = Console.ReadLine()) != null)
                    simulator.Send(line);
            }
        }
    }
}
