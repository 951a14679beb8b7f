// Stand-in for the SciCom serial-port library, written from how SerialPortModel/SerialPort.cs
// calls it. It does real serial I/O on the port's device file: the port name is the path of that
// file (a relative name such as COM1 resolves against the working directory), the line is set
// raw with stty, and a reader thread fills the receive queue.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace SciCom
{
    public class PortController
    {
        public enum ParityValue
        {
            newNone
        }

        public enum StopBitsValue
        {
            new2
        }

        private readonly List<byte> receiveQueue = new List<byte>();
        private FileStream stream;
        private Thread reader;
        private volatile bool closing;

        public PortController()
        {
            BaudRate = 9600;
            DataBits = 8;
        }

        public int BaudRate { get; set; }
        public ParityValue Parity { get; set; }
        public short DataBits { get; set; }
        public StopBitsValue StopBits { get; set; }
        public bool XonXoff { get; set; }
        public bool DtrDsr { get; set; }
        public bool RtsCts { get; set; }
        public bool Dtr { get; set; }
        public bool Rts { get; set; }

        public bool IsOpen
        {
            get { return stream != null; }
        }

        public StringCollection SystemPorts
        {
            get
            {
                StringCollection ports = new StringCollection();
                ports.AddRange(System.IO.Ports.SerialPort.GetPortNames());
                return ports;
            }
        }

        public int BytesUsedRQ
        {
            get
            {
                lock (receiveQueue)
                {
                    return receiveQueue.Count;
                }
            }
        }

        /// <summary>
        /// Writes go out before they return, so nothing waits in the transmit queue.
        /// </summary>
        public int BytesUsedTQ
        {
            get { return 0; }
        }

        public void Open(string portName)
        {
            if (IsOpen)
            {
                throw new IOException("The port is already open.");
            }

            string path = Path.GetFullPath(portName);
            FileStream opened = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            try
            {
                // "min 0 time 1" makes a read return after a tenth of a second without data, so
                // the reader thread can see that the port is closing.
                string settings = string.Format("-F {0} raw -echo min 0 time 1 {1} cs{2} -parenb cstopb {3}ixon {3}ixoff {4}crtscts",
                    path, BaudRate, DataBits, XonXoff ? "" : "-", RtsCts ? "" : "-");
                Process stty = Process.Start(new ProcessStartInfo("stty", settings) { UseShellExecute = false, RedirectStandardError = true });
                stty.StandardError.ReadToEnd();
                stty.WaitForExit();
                if (stty.ExitCode != 0)
                {
                    throw new IOException(portName + " is not a serial port.");
                }
            }
            catch
            {
                opened.Dispose();
                throw;
            }

            ClearRQ();
            closing = false;
            stream = opened;
            reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }

            closing = true;
            reader.Join();
            stream.Dispose();
            stream = null;
        }

        public int WriteBinary(byte[] data, int count, int timeout)
        {
            stream.Write(data, 0, count);
            stream.Flush();
            return count;
        }

        public int Write(string text, int count, int timeout)
        {
            return WriteBinary(Encoding.ASCII.GetBytes(text), count, timeout);
        }

        /// <summary>
        /// Waits until count bytes came or timeoutMs ran out, and returns what came, at most count
        /// bytes.
        /// </summary>
        public byte[] ReadBinary(int count, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (receiveQueue)
            {
                while (receiveQueue.Count < count)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                    {
                        break;
                    }
                    Monitor.Wait(receiveQueue, left);
                }
                return Take(Math.Min(count, receiveQueue.Count));
            }
        }

        public byte[] ReadBinary()
        {
            lock (receiveQueue)
            {
                return Take(receiveQueue.Count);
            }
        }

        public string Read()
        {
            return Encoding.ASCII.GetString(ReadBinary());
        }

        public void ClearRQ()
        {
            lock (receiveQueue)
            {
                receiveQueue.Clear();
            }
        }

        public void ClearTQ()
        {
        }

        /// <summary>
        /// The device file reports no line errors.
        /// </summary>
        public void GetErrorStatus(out bool parity, out bool framing, out bool overrun)
        {
            parity = false;
            framing = false;
            overrun = false;
        }

        private byte[] Take(int count)
        {
            byte[] taken = receiveQueue.GetRange(0, count).ToArray();
            receiveQueue.RemoveRange(0, count);
            return taken;
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[256];
            while (!closing)
            {
                int n;
                try
                {
                    n = stream.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    Thread.Sleep(100);
                    continue;
                }
                if (n > 0)
                {
                    lock (receiveQueue)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            receiveQueue.Add(buffer[i]);
                        }
                        Monitor.PulseAll(receiveQueue);
                    }
                }
            }
        }
    }
}
