using System;
using ALMACore.Core.DataTypes;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// Hands log lines to a sink, such as the UI console.
    /// </summary>
    public class Logger
    {
        private readonly Action<string, ALMAProgressType> sink;

        public Logger(Action<string, ALMAProgressType> sink)
        {
            this.sink = sink;
        }

        public void Log(string message)
        {
            Log(message, ALMAProgressType.Information);
        }

        public void Log(string message, ALMAProgressType type)
        {
            sink?.Invoke(message, type);
        }
    }
}
