/*
 * Opens a SQLite connection at dbPath, with DateTime stored as ticks, and blocks until the
 * AnnotationItem table exists before Context is used.
 */
using SQLite;

namespace MinoVan.Client.App.Data
{
    public class AppDatabase
    {
        public readonly SQLiteAsyncConnection Context;

        public AppDatabase(string dbPath)
        {
            Context = new SQLiteAsyncConnection(dbPath, true);

            setupTables();
        }

        void setupTables()
        {
            Context.CreateTableAsync<Models.AnnotationItem>().Wait();
        }
    }
}
