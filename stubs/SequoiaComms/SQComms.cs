// Replacement for the maker's serial-communications library: the instrument search.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace SequoiaComms
{
    public static class SQComms
    {
        /// <summary>
        /// Called with each port's name as the search tries it.
        /// </summary>
        public static Action<string> CurrentCom;

        /// <summary>
        /// Tries each port at each baud rate until one answers a carriage return with one of the
        /// prompts. That port is handed out open and its name written to com. With autoSearch
        /// every port is tried, com first; without it only com.
        /// </summary>
        public static bool SearchForInstrument(out SerialPort port, int[] baudRates, ref string com, bool autoSearch, string[] prompts, string[] sleep)
        {
            List<string> names = new List<string>();
            if (autoSearch)
            {
                names.AddRange(SerialPort.GetPortNames());
                if (names.Remove(com))
                {
                    names.Insert(0, com);
                }
            }
            else
            {
                names.Add(com);
            }

            foreach (string name in names)
            {
                CurrentCom?.Invoke(name);
                foreach (int baudRate in baudRates)
                {
                    // The read loops of the program rely on reads ending, and the AOBS waits out
                    // its wiper on a TimeoutException, so reads time out after 3 seconds.
                    port = new SerialPort(name, baudRate, Parity.None, 8, StopBits.One) { Handshake = Handshake.None, ReadTimeout = 3000 };
                    try
                    {
                        port.Open();
                        string reply = Listen(port);
                        // An instrument that is asleep answers nothing: more carriage returns
                        // wake it.
                        if (sleep.Contains(reply.Trim()))
                        {
                            port.Write("\r\r");
                            reply = Listen(port);
                        }
                        if (prompts.Any(reply.Contains))
                        {
                            com = name;
                            return true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    port.Close();
                }
            }

            port = null;
            return false;
        }

        private static string Listen(SerialPort port)
        {
            port.Write("\r");
            Thread.Sleep(500);
            return port.ReadExisting();
        }
    }
}
