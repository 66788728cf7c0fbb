/*
 * Declares a disposable logger for single or multiple messages with extra arguments, plus separate
 * entries for handled and unhandled exceptions.
 */
using System;

namespace MinoVan.Client.App.Interfaces
{
    public interface ILoggerService : IDisposable
    {
        void Log(string message, params object[] args);
        void Log(string[] messages, params object[] args);
        void LogError(string message, Exception ex);
        void LogUnhandledException(string message, Exception ex);
    }
}
