/*
 * Forwards attach, detach and mode changes for a tuner, identified by host and port id, to Module1
 * and returns its status code unchanged.
 */
namespace StreamlineScanner
{
    public class StreamlineConnect
    {
        public int registerClient(string ip, string id) => Module1.media_attach_device(ip, id);

        public int unregisterClient(string host, string portid) => Module1.media_detach_device(host, portid);

        public int UpdateDeviceMode(string host, string portid, string mode) => Module1.media_set_device_mode(host, portid, mode);
    }
}
