// Replaces the MvvmCross 4 Sqlite plugin (MvvmCross.Plugins.Sqlite); hands on to sqlite-net-pcl. The factory opens the
// database files in the data folder given to it.
using System.IO;
using SQLite;

namespace MvvmCross.Plugins.Sqlite
{
    public interface IMvxSqliteConnectionFactory
    {
        SQLiteConnection GetConnection(string databaseName, bool prefixPlatformPath = true);
    }

    public class MvxSqliteConnectionFactory : IMvxSqliteConnectionFactory
    {
        private readonly string _folder;

        public MvxSqliteConnectionFactory(string folder)
        {
            _folder = folder;
        }

        public SQLiteConnection GetConnection(string databaseName, bool prefixPlatformPath = true)
        {
            if (!prefixPlatformPath)
                return new SQLiteConnection(databaseName);
            Directory.CreateDirectory(_folder);
            return new SQLiteConnection(Path.Combine(_folder, databaseName));
        }
    }
}
