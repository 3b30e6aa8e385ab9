using System;
using System.Linq;
using RalsaNexBusiness.Database;

namespace RalsaNexBusiness.Repositories
{
    public class DbMetaDataRepository
    {
        private readonly SQLiteConnection _connection;
        private readonly ILogger _logger;

        public DbMetaDataRepository(SQLiteConnection connection, ILogger logger)
        {
            _connection = connection;
            _logger = logger;
        }

        public SQLiteConnection Connection { get { return _connection; } }
        public ILogger Logger { get { return _logger; } }
        public bool ColumnExistsIn(string tableName, string columnName)
        {
            var query = string.Format("pragma table_info(\"{0}\")", tableName.ToLower().Replace("\"", "\"\""));
            var infos = _connection.Query<SQLiteConnection.TableInfo>(query);
            // The column name comparison is exact and case-sensitive, unlike TableExists.
            return infos.Any(c => columnName.Equals(c.name));
        }

        public bool TableExists(string tableName)
        {
            var query = "select * from sqlite_master";
            var tables = _connection.Query<SQLiteConnection.SQLiteMaster>(query);
            // This compares names case-insensitively across every sqlite_master row, so an index,
            // view or trigger with the name also counts.
            return tables.Any(table => table.name.ToLower().Equals(tableName.ToLower()));
        }

        /// <summary>
        /// general internal tool
        /// </summary>
        public int GetDatabaseVersion()
        {
            return _connection.Query<int>("pragma user_version").First();
        }

        public void SetDatabaseVersion(int version)
        {
            _connection.Execute(string.Format("pragma user_version={0}", version));
        }

    }
}
