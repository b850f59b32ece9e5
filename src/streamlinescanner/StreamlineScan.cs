/*
 * Finds tuners on a background thread by sending a "scan" datagram to one address on UDP port
 * 7557, then collecting tab-separated answers for two seconds. That repeats each round. Each round
 * is compared with the last one: new tuners go to the form with update 0, tuners whose client
 * count changed go again with update 1, and tuners that no longer answer are deleted. Text fields
 * reach the form as null-terminated bytes in the system default encoding. stopscan waits for the
 * loop to end before it closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StreamlineScanner
{
    public class StreamlineScan
    {
        public const int port = 7557;

        private readonly Form1 form;

        private readonly IPEndPoint target;

        private readonly UdpClient scanner;

        private Thread thread;

        private volatile bool running;

        public StreamlineScan(Form1 form, string address)
        {
            this.form = form;
            // IPAddress.Parse throws FormatException on text that is not an address, so a bad
            // command-line argument fails here.
            target = new IPEndPoint(IPAddress.Parse(address), port);
            scanner = new UdpClient { EnableBroadcast = true };
        }

        public void startscan()
        {
            running = true;
            thread = new Thread(scanloop) { IsBackground = true };
            thread.Start();
        }

        public void stopscan()
        {
            running = false;
            // The loop notices the cleared flag within one 100 ms poll, so Join returns quickly
            // and the socket is closed only once nothing uses it.
            thread?.Join();
            scanner.Close();
        }

        private void scanloop()
        {
            // each tuner: ip, id, devicename, clients, capabilities, serial, connected
            var known = new Dictionary<string, string[]>();
            var query = Encoding.UTF8.GetBytes("scan");
            while (running)
            {
                try
                {
                    scanner.Send(query, query.Length, target);
                }
                catch (SocketException)
                {
                    // no route to the target: this round finds nothing
                }
                var answers = new Dictionary<string, string[]>();
                var end = DateTime.Now.AddSeconds(2);
                while (running && DateTime.Now < end)
                {
                    // The poll waits 100000 microseconds (0.1 s), so the running flag and the
                    // two-second deadline are rechecked about ten times a second.
                    if (!scanner.Client.Poll(100000, SelectMode.SelectRead)) continue;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try
                    {
                        data = scanner.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        // the target refused a scan (nothing listens there): wait for the next answer
                        continue;
                    }
                    var answer = Encoding.UTF8.GetString(data).Split('\t');
                    // The sender's address is put in front, so the key fields line up with the
                    // layout noted above: index 1 is the id and index 3 is the client count.
                    var tuner = new[] { from.Address.ToString() }.Concat(answer).ToArray();
                    answers[tuner[0] + " " + tuner[1]] = tuner;
                }
                // nothing is handed to the form before its window exists: the next round brings it again
                if (!running || !form.IsHandleCreated) continue;
                foreach (var entry in answers)
                {
                    if (!known.ContainsKey(entry.Key))
                    {
                        add(entry.Value, 0);
                    }
                    else if (known[entry.Key][3] != entry.Value[3])
                    {
                        add(entry.Value, 1);
                    }
                }
                foreach (var entry in known.Where(k => !answers.ContainsKey(k.Key)))
                {
                    del(entry.Value);
                }
                // known is replaced only after a delivered round. A skipped round leaves it as it
                // was, so the tuners are compared with it again next time.
                known = answers;
            }
        }

        private unsafe void add(string[] tuner, int update)
        {
            // fixed pins each array for the call, so the pointers are valid only inside this
            // block.
            fixed (sbyte* ip = native(tuner[0]), devicename = native(tuner[2]), capabilities = native(tuner[4]),
                   serial = native(tuner[5]), connected = native(tuner[6]))
            {
                form.addEntry(ip, int.Parse(tuner[1]), devicename, int.Parse(tuner[3]), capabilities, serial, connected, update);
            }
        }

        private unsafe void del(string[] tuner)
        {
            fixed (sbyte* ip = native(tuner[0]), serial = native(tuner[5]))
            {
                form.delEntry(ip, int.Parse(tuner[1]), serial);
            }
        }

        /// <summary>
        /// The appended "\0" gives the terminator. The array cast reinterprets the byte[] as
        /// sbyte[] without converting the values.
        /// </summary>
        private static sbyte[] native(string text) => (sbyte[])(Array)Encoding.Default.GetBytes(text + "\0");
    }
}
