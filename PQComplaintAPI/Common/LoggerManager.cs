using Serilog;
using Serilog.Core;

namespace PQComplaintAPI.Common
{
    /// <summary>
    /// The request loggers: one writing to the log file that LoggerSettings:FilePath names, one
    /// to the Seq server at LoggerSettings:SeqUrl. Each is built on first use and shared after.
    /// </summary>
    public static class LoggerManager
    {
        private static readonly object LoggerLock = new object();
        private static Logger _fileLogger;
        private static Logger _seqLogger;

        public static Logger GetFileLogger(IConfiguration configuration)
        {
            lock (LoggerLock)
            {
                return _fileLogger ??= new LoggerConfiguration()
                    .WriteTo.File(configuration["LoggerSettings:FilePath"], rollingInterval: RollingInterval.Day)
                    .CreateLogger();
            }
        }

        public static Logger GetSeqLogger(IConfiguration configuration)
        {
            lock (LoggerLock)
            {
                return _seqLogger ??= new LoggerConfiguration()
                    .WriteTo.Seq(configuration["LoggerSettings:SeqUrl"])
                    .CreateLogger();
            }
        }
    }
}
