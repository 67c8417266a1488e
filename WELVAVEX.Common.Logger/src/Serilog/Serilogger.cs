using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Serilog;
using Serilog.Events;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Model;

namespace WELVAVEX.Common.Logger.Serilog
{
    /// <summary>
    /// The program's logger: writes to the console and to a log file through Serilog, as LogTo says,
    /// and keeps the statistics and messages of the run for the NFO and MRNFO files.
    /// </summary>
    public sealed class Serilogger : ILogger
    {
        #region Singleton...
        private static readonly Lazy<Serilogger> instance = new Lazy<Serilogger>(() => new Serilogger());

        public static Serilogger Instance
        {
            get { return instance.Value; }
        }
        #endregion

        #region Private Members...
        private const string OUTPUT_TEMPLATE = "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

        private readonly global::Serilog.ILogger consoleLogger;
        private readonly global::Serilog.ILogger fileLogger;
        private readonly List<NfoStatistic> statistics = new List<NfoStatistic>();
        private readonly List<NfoMessage> messages = new List<NfoMessage>();
        private readonly object lockObject = new object();
        #endregion

        #region Constructor...
        private Serilogger()
        {
            var programName = Assembly.GetEntryAssembly()?.GetName().Name ?? "ScanWin";
            var logFile = Path.Combine(AppContext.BaseDirectory, "Logs", programName + "-.log");

            consoleLogger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Information, outputTemplate: OUTPUT_TEMPLATE)
                .CreateLogger();

            fileLogger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(logFile, outputTemplate: OUTPUT_TEMPLATE, rollingInterval: RollingInterval.Day, shared: true)
                .CreateLogger();
        }
        #endregion

        #region ILogger...
        public void LogMessage(LogTo logTo, MessageLevel level, string source, string message)
        {
            var eventLevel = GetEventLevel(level);

            if (logTo.HasFlag(LogTo.Console))
            {
                consoleLogger.Write(eventLevel, "{Source}: {Text:l}", source, message);
            }

            if (logTo.HasFlag(LogTo.FileOnly))
            {
                fileLogger.Write(eventLevel, "{Source}: {Text:l}", source, message);
            }

            // ultra verbose logging is for the log file only
            if (level != MessageLevel.UltraVerboseLogging)
            {
                lock (lockObject)
                {
                    messages.Add(new NfoMessage { Time = DateTime.Now, Level = GetLevelName(level), Source = source, Text = message });
                }
            }
        }

        public void LogStatistic(string name, string value)
        {
            lock (lockObject)
            {
                // a statistic logged again takes the new value
                var statistic = statistics.FirstOrDefault(x => x.Name == name);
                if (statistic == null)
                {
                    statistics.Add(new NfoStatistic { Name = name, Value = value });
                }
                else
                {
                    statistic.Value = value;
                }
            }
        }

        public void Save(string path)
        {
            var nfoLog = CreateNfoLog();

            var xmlSerializer = new XmlSerializer(typeof(NfoLog));
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                xmlSerializer.Serialize(writer, nfoLog);
            }
        }

        public void SaveAsText(string path)
        {
            var nfoLog = CreateNfoLog();

            var text = new StringBuilder();
            text.AppendLine($"NFO created {nfoLog.Created:yyyy-MM-dd HH:mm:ss} on {nfoLog.ComputerName}");
            text.AppendLine();
            text.AppendLine("Statistics");
            text.AppendLine("----------");
            foreach (var statistic in nfoLog.Statistics)
            {
                text.AppendLine($"{statistic.Name}: {statistic.Value}");
            }

            text.AppendLine();
            text.AppendLine("Messages");
            text.AppendLine("--------");
            foreach (var message in nfoLog.Messages)
            {
                text.AppendLine($"{message.Time:yyyy-MM-dd HH:mm:ss} [{message.Level}] {message.Source}: {message.Text}");
            }

            File.WriteAllText(path, text.ToString());
        }
        #endregion

        #region Private Methods...
        private NfoLog CreateNfoLog()
        {
            lock (lockObject)
            {
                return new NfoLog
                {
                    Created = DateTime.Now,
                    ComputerName = Environment.MachineName,
                    Statistics = statistics.Select(x => new NfoStatistic { Name = x.Name, Value = x.Value }).ToList(),
                    Messages = messages.ToList()
                };
            }
        }

        private static LogEventLevel GetEventLevel(MessageLevel level)
        {
            switch (level)
            {
                case MessageLevel.UltraVerboseLogging:
                case MessageLevel.Verbose:
                    return LogEventLevel.Verbose;
                case MessageLevel.Debug:
                    return LogEventLevel.Debug;
                case MessageLevel.Warning:
                    return LogEventLevel.Warning;
                case MessageLevel.Error:
                    return LogEventLevel.Error;
                default:
                    return LogEventLevel.Information;
            }
        }

        private static string GetLevelName(MessageLevel level)
        {
            // Warn and Warning are one level: name it once
            return level == MessageLevel.Warning ? "Warning" : level.ToString();
        }
        #endregion
    }
}
