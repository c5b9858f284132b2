// Stand-in for the Akavache.Sqlite3 package: start-up registration of the caches.
using System;

namespace Akavache.Sqlite3
{
    public static class Registrations
    {
        /// <summary>Names the caches after the app and runs the SQLite initialisation it is given.</summary>
        public static void Start(string applicationName, Action initSql)
        {
            BlobCache.ApplicationName = applicationName;
            initSql?.Invoke();
        }
    }
}
