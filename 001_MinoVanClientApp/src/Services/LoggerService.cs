/*
 * Collects log lines in memory and lets a background task append them to a daily file; the
 * constructor starts that task and Dispose cancels its token. Log and LogError format each line
 * with a UTC timestamp and a level and put it on the queue. writeLogQueueToFile drains the queue
 * and passes the batch to writeToFile. LogError and LogUnhandledException also report the
 * exception to App Center Crashes, and LogUnhandledException writes nothing to the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using Microsoft.AppCenter.Crashes;
using TaskExtensions = MinoVan.Client.App.Helpers.TaskExtensions;

namespace MinoVan.Client.App.Services
{
    public class LoggerService : ILoggerService, IDisposable
    {
        #region Property

        /// <summary>
        /// Shared between the callers of Log and the background writer, which empties it on each
        /// run.
        /// </summary>
        private Queue<string> _logQueue;

        private CancellationTokenSource _cancellationSource;

        #endregion Property

        #region Constructor

        public LoggerService()
        {
            _logQueue = new Queue<string>();
            _cancellationSource = new CancellationTokenSource();
            startLogWriter();
        }

        #endregion Constructor

        #region Public Method

        private void startLogWriter()
        {
            var ct = _cancellationSource.Token;

            // Runs writeLogQueueToFile with a two-second interval and the token that Dispose
            // cancels.
            System.Threading.Tasks.Task.Factory.StartNewTaskContinuously(() => { writeLogQueueToFile(); }, ct, System.TimeSpan.FromSeconds(2));
        }

        public void Log(string message, params object[] args)
        {
            var logMessage = getLogHeader(message, "INFO");

            // Args are joined onto the same line, so Log("x", 1, 2) yields the header line
            // followed by " / args: 1, 2".
            if (args != null && args.Length > 0)
                logMessage = logMessage + " / args: " + string.Join(", ", args);

            enqueue(logMessage);
        }

        public void Log(string[] messages, params object[] args)
        {
            var messageList = new List<string>();

            foreach (var m in messages)
                enqueue(getLogHeader(m, "INFO"));

            // Unlike the single-message overload, args go on their own line with no timestamp
            // header.
            if (args != null && args.Length > 0)
                enqueue("Args: " + string.Join(", ", args));
        }

        public void LogError(string message, Exception ex)
        {
            // The message and the exception are written to the log file; the exception also goes to Crashes.
            foreach (var line in buildLogMessageList(message, ex))
                enqueue(line);
            Crashes.TrackError(ex);
        }
        #endregion Public Method

        #region Private Method

        private void enqueue(string logMessage)
        {
            // Null or empty strings are dropped, so they never reach the file.
            if (!string.IsNullOrEmpty(logMessage))
                _logQueue.Enqueue(logMessage);
        }

        public void LogUnhandledException(string message, Exception ex)
        {
            Crashes.TrackError(ex);
        }

        private string getLogHeader(string message, string logType)
        {
           return string.Format("{0} [{1}] {2}", DateTime.UtcNow.ToString("[yyyy-MM-dd HH:mm:ss]"), logType, message);
        }

        /// <summary>
        /// Produces the header line, the exception message and its stack trace if present. For the
        /// first inner exception it adds a marker line, its message and its stack trace; deeper
        /// inner exceptions are not included.
        /// </summary>
        private List<string> buildLogMessageList(string message, Exception ex)
        {
            var messageList = new List<string>
            {
                getLogHeader(message, "ERROR"),
                ex.Message
            };

            if (ex.StackTrace != null)
                messageList.Add(ex.StackTrace);

            if (ex.InnerException != null)
            {
                messageList.Add("Inner Exception:");
                messageList.Add(ex.InnerException.Message);
                if (ex.InnerException.StackTrace != null)
                    messageList.Add(ex.InnerException.StackTrace);

            }

            return messageList;
        }

        private void writeLogQueueToFile()
        {
            try
            {
                if (_logQueue.Count == 0)
                    return;

                var writeMessages = new List<string>();

                // Every queued line is moved out before writing, so a failure in writeToFile loses
                // this batch, while the catch keeps the background task running.
                while (_logQueue.Count > 0)
                    writeMessages.Add(_logQueue.Dequeue());

                // The file name uses the local date while the headers use UTC, so lines logged
                // near midnight can land in a file dated differently from their timestamps.
                writeToFile("Logs/" + DateTime.Now.ToString("yyyyMMdd") + ".log", writeMessages);
            }
            catch
            {
            }
        }

        private void writeToFile(string relativeFilePath, List<string> writeMessages)
        {
            var path = Utilities.SharedUtilityFunctions.GetFullPath(relativeFilePath);

            if (!Directory.Exists(path))
                Directory.CreateDirectory(Path.GetDirectoryName(path));

            File.AppendAllLines(path, writeMessages);

        }
        #endregion Private Method

        public void Dispose()
        {
           _cancellationSource.Cancel(false);
        }
    }
}
