/*
 * Runs the file cleaner and then starts the database cleaner, in that order, on a thread-pool
 * thread that the caller does not wait for.
 */
using System.Threading.Tasks;

namespace MinoVan.Client.App.Utilities
{
    public class AppCleanup
    {
        public async void Execute()
        {
            await Task.Run(() =>
            {
                var fileCleaner = new FileCleaner();
                fileCleaner.Execute();

                var databaseCleaner = new DatabaseCleaner();
                databaseCleaner.Execute();
            });
        }
    }
}
