// Stand-in for the StreamlineTV driver's client library (Module1). The real driver attaches StreamlineTV
// network tuners to this system as local devices; it is not on these machines. This one keeps the table of
// the devices attached in this run and asks the tuner at the given host over UDP, as the tuner stand-in
// (stubs/StreamlineTuner) answers: "attach ID" gives the tuner's devicename, capabilities and mode.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using StreamlineScanner;

public static class Module1
{
    // each device: devicename, host, portid, mode, capabilities
    private static readonly List<string[]> devices = new List<string[]>();

    public static string[][] media_enum_devices() => devices.ToArray();

    public static int media_attach_device(string host, string portid)
    {
        using (var tuner = new UdpClient())
        {
            tuner.Client.ReceiveTimeout = 2000;
            try
            {
                send(tuner, host, "attach " + portid);
                var from = new IPEndPoint(IPAddress.Any, 0);
                var answer = Encoding.UTF8.GetString(tuner.Receive(ref from)).Split('\t');
                devices.Add(new[] { answer[0], host, portid, answer[2], answer[1] });
                return 0;
            }
            catch (SocketException)
            {
                return 1;
            }
        }
    }

    public static int media_detach_device(string host, string portid)
    {
        var device = find(host, portid);
        if (device == null) return 1;
        using (var tuner = new UdpClient())
        {
            send(tuner, host, "detach " + portid);
        }
        devices.Remove(device);
        return 0;
    }

    public static int media_set_device_mode(string host, string portid, string mode)
    {
        var device = find(host, portid);
        if (device == null) return 1;
        device[3] = mode;
        return 0;
    }

    private static string[] find(string host, string portid) => devices.Find(d => d[1] == host && d[2] == portid);

    private static void send(UdpClient tuner, string host, string request)
    {
        var bytes = Encoding.UTF8.GetBytes(request);
        tuner.Send(bytes, bytes.Length, host, StreamlineScan.port);
    }
}
