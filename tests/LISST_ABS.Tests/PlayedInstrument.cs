using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace LISST_ABS.Tests
{
    /// <summary>
    /// Plays the instrument on the master side of a pseudo-terminal, while the program's classes
    /// use Port, opened on its slave path. A command is answered once its carriage return has
    /// arrived; a streamed line is sent again and again, as the instrument streams its readings.
    /// </summary>
    sealed class PlayedInstrument : IDisposable
    {
        [DllImport("libc")] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc")] static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] static extern int close(int fd);

        readonly int master;
        readonly int slave;
        readonly Func<string, string> answer;
        volatile string streamed;
        volatile bool disposed;

        public SerialPort Port { get; }

        /// <param name="answer">the reply to a command, or null for none</param>
        public PlayedInstrument(Func<string, string> answer = null)
        {
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new InvalidOperationException("no pseudo-terminal");
            }
            // Raw before the port opens, so that nothing the instrument sends is echoed back.
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            this.answer = answer;
            Port = new SerialPort(Marshal.PtrToStringAnsi(ptsname(master))) { ReadTimeout = 5000 };
            Port.Open();
            new Thread(Listen) { IsBackground = true }.Start();
            new Thread(Stream) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Streams line until read returns.
        /// </summary>
        public T WhileStreaming<T>(string line, Func<T> read)
        {
            streamed = line + "\r\n";
            try
            {
                return read();
            }
            finally
            {
                streamed = null;
            }
        }

        /// <summary>
        /// Sends head, then starts read before the rest of the line comes, as when a read starts
        /// while a streamed line is half sent.
        /// </summary>
        public T MidLine<T>(string head, string tail, Func<T> read)
        {
            Send(head);
            Thread.Sleep(300);
            T result = default;
            Thread reading = new Thread(() => result = read());
            reading.Start();
            Thread.Sleep(500);
            Send(tail + "\r\n");
            reading.Join();
            return result;
        }

        void Listen()
        {
            byte[] buffer = new byte[256];
            StringBuilder command = new StringBuilder();
            nint count;
            while ((count = read(master, buffer, buffer.Length)) > 0)
            {
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, (int)count))
                {
                    if (c != '\r')
                    {
                        command.Append(c);
                        continue;
                    }
                    string reply = answer?.Invoke(command.ToString());
                    command.Clear();
                    if (reply != null)
                    {
                        Send(reply);
                    }
                }
            }
        }

        void Stream()
        {
            while (!disposed)
            {
                string line = streamed;
                if (line != null)
                {
                    Send(line);
                }
                Thread.Sleep(20);
            }
        }

        void Send(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            write(master, bytes, bytes.Length);
        }

        public void Dispose()
        {
            disposed = true;
            Port.Close();
            close(slave);
            close(master);
        }
    }
}
