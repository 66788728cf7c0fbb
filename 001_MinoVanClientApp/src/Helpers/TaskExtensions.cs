using System;
using System.Threading;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the action at once and then again after every interval, until the token is cancelled.
        /// </summary>
        public static Task StartNewTaskContinuously(this TaskFactory factory, Action action, CancellationToken token, TimeSpan interval)
        {
            return factory.StartNew(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    action();
                    try
                    {
                        await Task.Delay(interval, token);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }, token).Unwrap();
        }
    }
}
