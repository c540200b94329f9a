using System;
using System.IO;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using LicenceServer;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// The licence calls: the licence file's first line is the key, and the licence server decides.
    /// </summary>
    public partial class UiHelper
    {
        private readonly LicenceServerClient licenceServer = new LicenceServerClient();
        private string licencePath;
        /// <summary>
        /// The licence state the core status stands behind: OK only once the licence server has
        /// accepted the key.
        /// </summary>
        private CoreStatus licenceStatus = CoreStatus.NoLicenceFile;

        /// <summary>
        /// Points the core at the licence file and validates it.
        /// </summary>
        public Task<UiResponse> UIHelper_License_SetLicensePath(string path, ALMAProgressHelper progress, Logger log)
        {
            licencePath = path;
            return Task.Run(() => UIHelper_License_ValidateLicense(progress, log));
        }

        /// <summary>
        /// Sends the key of the licence file to the licence server; the core's licence state follows
        /// its answer.
        /// </summary>
        public UiResponse UIHelper_License_ValidateLicense(ALMAProgressHelper progress, Logger log)
        {
            var key = ReadLicenceKey();
            if (key == null)
            {
                licenceStatus = CoreStatus.NoLicenceFile;
                progress?.Report(100, ALMAProgressType.Error);
                return UiResponse.Failure("No licence file: " + licencePath, CoreStatus.NoLicenceFile);
            }

            var reply = licenceServer.Validate(key);
            licenceStatus = reply.Accepted ? CoreStatus.OK : CoreStatus.LicenceVoid;
            progress?.Report(100, reply.Accepted ? ALMAProgressType.Success : ALMAProgressType.Error);
            return new UiResponse(reply.Accepted, licenceStatus, reply.Message);
        }

        /// <summary>
        /// Posts a usage heartbeat for the licence key. A refused heartbeat voids the licence.
        /// </summary>
        public Task<UiResponse> UIHelper_License_SendHeartBeat(HeartbeatData data, ALMAProgressHelper progress, Logger log)
        {
            return Task.Run(() =>
            {
                var key = ReadLicenceKey();
                if (key == null)
                {
                    licenceStatus = CoreStatus.NoLicenceFile;
                    return UiResponse.Failure("No licence file: " + licencePath, CoreStatus.NoLicenceFile);
                }

                var reply = licenceServer.Heartbeat(key, data?.mac, data?.username, data?.client_version, data?.ip, data?.uptime ?? 0d);
                if (!reply.Accepted)
                {
                    licenceStatus = CoreStatus.LicenceVoid;
                    return UiResponse.Failure(reply.Message, CoreStatus.LicenceVoid);
                }
                return UiResponse.Success(reply.Message);
            });
        }

        /// <summary>
        /// The first line of the licence file, empty for an empty file; null when there is no file.
        /// </summary>
        private string ReadLicenceKey()
        {
            if (string.IsNullOrEmpty(licencePath) || !File.Exists(licencePath))
                return null;
            using (var reader = new StreamReader(licencePath))
                return (reader.ReadLine() ?? "").Trim();
        }
    }
}
