using ALMACore.Core.DataTypes;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// State of the core. The spellings are the ones the callers use.
    /// </summary>
    public enum CoreStatus
    {
        OK,
        Loading,
        NotLoaded,
        NoLicenceFile,
        LicenceVoid,
        LicenseExpired,
        Error
    }

    /// <summary>
    /// The answer of every UiHelper call: whether it worked, the core's status and a message.
    /// </summary>
    public class UiResponse
    {
        public bool OK;
        public CoreStatus Status;
        public string Message;

        public UiResponse(bool ok, CoreStatus status, string message)
        {
            OK = ok;
            Status = status;
            Message = message ?? "";
        }

        public static UiResponse Success(string message = "OK") => new UiResponse(true, CoreStatus.OK, message);

        public static UiResponse Failure(string message, CoreStatus status = CoreStatus.Error) => new UiResponse(false, status, message);

        /// <summary>
        /// Writes the outcome under a label: a success as information, a failure as an error.
        /// </summary>
        public void Log(string label, Logger log)
        {
            if (OK)
                log?.Log(label + ": " + Message, ALMAProgressType.Information);
            else
                log?.Log(label + ": " + Message, ALMAProgressType.Error);
        }
    }
}
