/*
 * Asks AnnotationOperations to clear old annotations from the app database, passing a cutoff of
 * now minus daysToKeep days, which is 30 unless given.
 */
using System;

using MinoVan.Client.App.Data;

namespace MinoVan.Client.App.Utilities
{
    public class DatabaseCleaner
    {
        private TimeSpan _keepTimeSpan;
        public DatabaseCleaner(int daysToKeep = 30)
        {
            _keepTimeSpan = new TimeSpan(daysToKeep, 0, 0, 0);
        }

        public async void Execute()
        {
            await AnnotationOperations.ClearOldAnnotationsAsync(App.Database, DateTimeOffset.Now.Subtract(this._keepTimeSpan));
        }
    }
}
