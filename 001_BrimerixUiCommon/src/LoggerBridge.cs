using System;
using Microsoft.Extensions.Logging;

namespace Brimerix.UiCommon
{
    /// <summary>
    /// A Microsoft.Extensions.Logging logger that writes to Logger, for components that log
    /// through that interface.
    /// </summary>
    public class LoggerBridge : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => Logger.Enabled && logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }
            string message = formatter(state, exception);
            if (exception != null)
            {
                message += " " + exception;
            }
            Logger.Log(ToLevel(logLevel), message, eventId.Name ?? "");
        }

        private static level_enum ToLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace: return level_enum.Trace;
                case LogLevel.Debug: return level_enum.Debug;
                case LogLevel.Information: return level_enum.Info;
                case LogLevel.Warning: return level_enum.Warning;
                case LogLevel.Error: return level_enum.Error;
                default: return level_enum.Critical;
            }
        }
    }
}
