/*
 * One shared logger. Each call appends a time-stamped line to a log file under the user's local
 * application data folder; a failure to write is swallowed, so logging never breaks a job.
 */
using System;
using System.IO;

namespace PSTCompress.loggers
{
    public class CLogger
    {
        private static readonly CLogger _instance = new CLogger();
        private static readonly object _lock = new object();

        private static readonly string LogFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "PSTCompress", "Logs", "PSTCompress.log");

        private CLogger()
        {
        }

        public static CLogger GetObject()
        {
            return _instance;
        }

        public void WriteLog(string message)
        {
            Append(message);
        }

        public void WriteLog(string message, int line, string method)
        {
            Append($"{method} (line {line}): {message}");
        }

        private void Append(string text)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }
    }
}
