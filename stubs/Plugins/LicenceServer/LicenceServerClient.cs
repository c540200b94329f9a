// Stands in for the licence server, which is outside this program: the core hands it a licence key
// to validate and sends it usage heartbeats. There is no licence server here, so this stand-in
// refuses every validation and every heartbeat, whatever it is sent.
namespace LicenceServer
{
    /// <summary>
    /// The server's answer: whether it accepted the request, and its message.
    /// </summary>
    public class LicenceServerReply
    {
        public bool Accepted { get; }
        public string Message { get; }

        public LicenceServerReply(bool accepted, string message)
        {
            Accepted = accepted;
            Message = message;
        }
    }

    /// <summary>
    /// The client the core calls to reach the licence server.
    /// </summary>
    public class LicenceServerClient
    {
        private const string NoServer = "no licence server is available to this build";

        /// <summary>
        /// Asks the server to validate a licence key.
        /// </summary>
        public LicenceServerReply Validate(string key)
        {
            return new LicenceServerReply(false, "Licence refused: " + NoServer);
        }

        /// <summary>
        /// Sends a usage heartbeat for a licence key.
        /// </summary>
        public LicenceServerReply Heartbeat(string key, string mac, string username, string clientVersion, string ip, double uptime)
        {
            return new LicenceServerReply(false, "Heartbeat refused: " + NoServer);
        }
    }
}
