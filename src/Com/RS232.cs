using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Com
{
    /// <summary>
    /// The serial link to the device (CData.HCSCOM), on System.IO.Ports.SerialPort. Reads poll the
    /// port, because SerialPort.DataReceived does not fire on Mono. The UI thread, the plotter timer
    /// and the firmware-update worker share one instance, so every member runs under an internal
    /// lock. No member throws: a closed or vanished port gives false (or 0).
    /// </summary>
    public class RS232
    {
        private CData cData;
        private SerialPort port = null;
        private readonly object portLock = new object();

        // stored by SetPortParameter, applied by bOpen
        private string portName = null;
        private int baudRate = 19200;
        private Parity parity = Parity.None;
        private int dataBits = 8;
        private StopBits stopBits = StopBits.One;

        // received bytes of bReadByte, traced as one piece at the next line end or port action
        private StringBuilder traceRx = new StringBuilder();

        public RS232(CData cData)
        {
            this.cData = cData;
            UiTimeOut = 200;
        }

        /// <summary>
        /// Time in ms that bReadString waits for the next byte of an unfinished line.
        /// </summary>
        public uint UiTimeOut { get; set; }

        /// <summary>
        /// Stores the port settings for the next bOpen. Parity and stop bits are Win32 DCB codes:
        /// parity 0..4 = none/odd/even/mark/space, stop bits 0/1/2 = 1/1.5/2.
        /// </summary>
        public void SetPortParameter(string port, int baud, int parity, int dataBits, int stopBits)
        {
            lock (portLock)
            {
                portName = port;
                baudRate = baud;
                this.parity = parity >= 0 && parity <= 4 ? (Parity)parity : Parity.None;
                this.dataBits = dataBits;
                this.stopBits = stopBits == 2 ? StopBits.Two : (stopBits == 1 ? StopBits.OnePointFive : StopBits.One);
            }
        }

        /// <summary>
        /// Opens the port with the stored settings (an open port is closed first) and drops what
        /// was received while it was closed.
        /// </summary>
        public bool bOpen()
        {
            lock (portLock)
            {
                Close();
                if (string.IsNullOrEmpty(portName))
                {
                    return false;
                }
                try
                {
                    port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                    port.Handshake = Handshake.None;
                    port.DtrEnable = false;
                    port.RtsEnable = false;
                    port.ReadTimeout = 500;
                    port.WriteTimeout = 2000;
                    port.Open();
                    port.DiscardInBuffer();
                    Trace("open " + portName + " " + baudRate.ToString());
                    return true;
                }
                catch (Exception ex)
                {
                    Trace("open " + portName + " failed: " + ex.Message);
                    Close();
                    return false;
                }
            }
        }

        public void Close()
        {
            lock (portLock)
            {
                if (port == null)
                {
                    return;
                }
                try
                {
                    port.Close();
                }
                catch (Exception)
                {
                }
                port = null;
                Trace("close");
            }
        }

        /// <summary>
        /// Drops pending input, then sends the string (one byte per character). Every caller reads
        /// its answer right after, so nothing older may be taken for it. mode is not used.
        /// </summary>
        public bool bWriteString(string s, int mode)
        {
            lock (portLock)
            {
                if (!IsOpen)
                {
                    return false;
                }
                try
                {
                    port.DiscardInBuffer();
                    byte[] data = new byte[s.Length];
                    for (int i = 0; i < s.Length; i++)
                    {
                        data[i] = (byte)s[i];
                    }
                    return Write(data, data.Length);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends the bytes as they are, without dropping pending input.
        /// </summary>
        public bool bWriteRaw(byte[] data, int count)
        {
            lock (portLock)
            {
                if (!IsOpen)
                {
                    return false;
                }
                return Write(data, count);
            }
        }

        /// <summary>
        /// Reads up to the terminator (not included in s) or up to maxLen characters; both return
        /// true. Returns false with what has arrived when no byte comes for UiTimeOut ms. A progress
        /// control is refreshed meanwhile, with the messages pumped.
        /// </summary>
        public bool bReadString(ref string s, int maxLen, int terminator, Control progress = null)
        {
            lock (portLock)
            {
                s = "";
                if (!IsOpen)
                {
                    return false;
                }
                StringBuilder sb = new StringBuilder();
                int last = Environment.TickCount;
                try
                {
                    while (true)
                    {
                        if (port.BytesToRead > 0)
                        {
                            int b = port.ReadByte();
                            last = Environment.TickCount;
                            if (b == terminator)
                            {
                                s = sb.ToString();
                                Trace("rx " + Escape(s + (char)b));
                                return true;
                            }
                            sb.Append((char)b);
                            if (sb.Length >= maxLen)
                            {
                                s = sb.ToString();
                                Trace("rx " + Escape(s));
                                return true;
                            }
                            continue;
                        }
                        if ((uint)(Environment.TickCount - last) >= UiTimeOut)
                        {
                            break;
                        }
                        if (progress != null)
                        {
                            progress.Refresh();
                            Application.DoEvents();
                        }
                        Thread.Sleep(1);
                    }
                }
                catch (Exception)
                {
                }
                s = sb.ToString();
                Trace("rx " + Escape(s) + " (timeout)");
                return false;
            }
        }

        /// <summary>
        /// Takes one received byte; false at once when none is there.
        /// </summary>
        public bool bReadByte(ref byte b)
        {
            lock (portLock)
            {
                if (!IsOpen)
                {
                    return false;
                }
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        int v = port.ReadByte();
                        if (v >= 0)
                        {
                            b = (byte)v;
                            if (cData.showTracer)
                            {
                                // traced line by line: at the second character of a CR LF / LF CR pair
                                traceRx.Append((char)v);
                                int n = traceRx.Length;
                                if (n > 1 && (v == '\n' || v == '\r') && (traceRx[n - 2] == '\n' || traceRx[n - 2] == '\r'))
                                {
                                    Trace(null);
                                }
                            }
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Copies the received bytes (at most buffer.Length) into buffer and returns their number,
        /// 0 when none is there.
        /// </summary>
        public int ReadAvailable(byte[] buffer)
        {
            lock (portLock)
            {
                if (!IsOpen)
                {
                    return 0;
                }
                try
                {
                    int n = Math.Min(port.BytesToRead, buffer.Length);
                    if (n <= 0)
                    {
                        return 0;
                    }
                    n = port.Read(buffer, 0, n);
                    Trace("rx ", buffer, n);
                    return n;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        private bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        // Writes the bytes; with cData.Delayed it returns only when they have gone out on the line
        // (the driver's queue is empty and the time of the characters at the baud rate has passed),
        // for callers that close the port or change the baud rate right after.
        private bool Write(byte[] data, int count)
        {
            try
            {
                port.Write(data, 0, count);
                Trace("tx ", data, count);
                if (cData.Delayed)
                {
                    try
                    {
                        int start = Environment.TickCount;
                        while (port.BytesToWrite > 0 && Environment.TickCount - start < 1000)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(count * 10000 / baudRate + 2);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // TRACER: every string sent and received goes with a time stamp to standard output.
        private void Trace(string direction, byte[] data, int count)
        {
            if (cData.showTracer) Trace(direction + Escape(Encoding.GetEncoding(28591).GetString(data, 0, count)));
        }

        private void Trace(string text)
        {
            if (!cData.showTracer)
            {
                return;
            }
            if (traceRx.Length > 0)
            {
                string rx = traceRx.ToString();
                traceRx.Length = 0;
                Trace("rx " + Escape(rx));
            }
            if (text != null)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " RS232 " + text);
            }
        }

        // control characters shown as \r, \n or <hex>
        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\r') sb.Append("\\r");
                else if (c == '\n') sb.Append("\\n");
                else if (c < ' ' || c > '~') sb.Append("<" + ((int)c).ToString("X2") + ">");
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
