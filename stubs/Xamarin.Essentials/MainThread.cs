// Stands in for Xamarin.Essentials MainThread, whose netstandard build has no platform part. The main
// thread is the app's UI loop, reached through Xamarin.Forms Device (whose platform the host supplies).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else Device.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => Run(() => { action(); return Task.FromResult(true); });

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Run(async () => { await funcTask().ConfigureAwait(false); return true; });

        static Task<T> Run<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread) return funcTask();
            var done = new TaskCompletionSource<T>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try { done.TrySetResult(await funcTask().ConfigureAwait(false)); }
                catch (Exception ex) { done.TrySetException(ex); }
            });
            return done.Task;
        }
    }
}
