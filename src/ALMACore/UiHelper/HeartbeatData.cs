namespace ALMACore.UiHelper
{
    /// <summary>
    /// One usage heartbeat for the licence server: the machine, the user, the client's version and
    /// the time in seconds the client has been running.
    /// </summary>
    public class HeartbeatData
    {
        public string mac;
        public string username;
        public string client_version;
        public string ip;
        public double uptime;
    }
}
