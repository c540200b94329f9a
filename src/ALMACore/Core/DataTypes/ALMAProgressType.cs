namespace ALMACore.Core.DataTypes
{
    /// <summary>
    /// Kind of a progress report or log line. The console filters on the upper-case names while
    /// the writers use the others, so each pair is the same value.
    /// </summary>
    public enum ALMAProgressType
    {
        None,
        Information,
        Info = Information,
        INFO = Information,
        Warning,
        WARNING = Warning,
        Error,
        ERROR = Error,
        Success,
        SUCCESS = Success,
        Completed = Success,
        Percent,
        binaryStatus
    }
}
