/*
 * The app's SQLite connection: sqlite-net's connection opened so that dates are kept as text, which is how
 * the repositories write them (ToString("s") and the culture's ToString()). The nested rows map the
 * results of "pragma table_info" and of "select * from sqlite_master".
 */
namespace RalsaNexBusiness.Database
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath)
            : base(databasePath, storeDateTimeAsTicks: false)
        {
        }

        public class TableInfo
        {
            public int cid { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public int notnull { get; set; }
            public string dflt_value { get; set; }
            public int pk { get; set; }
        }

        public class SQLiteMaster
        {
            public string type { get; set; }
            public string name { get; set; }
            public string tbl_name { get; set; }
            public int rootpage { get; set; }
            public string sql { get; set; }
        }
    }

    public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute
    {
    }

    public class AutoIncrementAttribute : SQLite.AutoIncrementAttribute
    {
    }
}
