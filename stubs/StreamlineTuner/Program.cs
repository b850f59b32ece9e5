// Stand-in for a StreamlineTV network tuner server, a device on the LAN that these machines lack.
// It serves the tuners given on its command line, four arguments each: devicename, capabilities bitmask,
// mode and serial (ids 0, 1, ...), on 127.0.0.1. It answers the scanner's "scan" with one datagram per
// tuner, and counts per tuner the clients that the driver stand-in (stubs/Module1.cs) attaches and detaches.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StreamlineTuner
{
    internal static class Program
    {
        // the StreamlineTV port, as StreamlineScan.port
        private const int port = 7557;

        private static void Main(string[] args)
        {
            var count = args.Length / 4;
            var clients = new int[count];
            var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Console.WriteLine("Serving " + count + " tuners on 127.0.0.1:" + port);
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var request = Encoding.UTF8.GetString(server.Receive(ref from)).Split(' ');
                if (request[0] == "scan")
                {
                    for (var i = 0; i < count; i++)
                    {
                        reply(server, from, i, args[4 * i], clients[i], args[4 * i + 1], args[4 * i + 3], clients[i] > 0 ? "Yes" : "No");
                    }
                    continue;
                }
                int id;
                if (request.Length < 2 || !int.TryParse(request[1], out id) || id < 0 || id >= count) continue;
                if (request[0] == "attach")
                {
                    clients[id]++;
                    reply(server, from, args[4 * id], args[4 * id + 1], args[4 * id + 2]);
                }
                else if (request[0] == "detach" && clients[id] > 0)
                {
                    clients[id]--;
                }
            }
        }

        private static void reply(UdpClient server, IPEndPoint to, params object[] fields)
        {
            var bytes = Encoding.UTF8.GetBytes(string.Join("\t", fields));
            server.Send(bytes, bytes.Length, to);
        }
    }
}
