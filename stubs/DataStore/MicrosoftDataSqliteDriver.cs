// Part of the stand-in for the agent's data store library: NHibernate has no driver for Microsoft.Data.Sqlite, so this one names its types.
using NHibernate.Driver;

namespace Torritix.DordeTor.Client.DataStore
{
    /// <summary>
    /// NHibernate driver for Microsoft.Data.Sqlite.
    /// </summary>
    public class MicrosoftDataSqliteDriver : ReflectionBasedDriver
    {
        public MicrosoftDataSqliteDriver()
            : base("Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite.SqliteConnection", "Microsoft.Data.Sqlite.SqliteCommand")
        {
        }

        public override bool UseNamedPrefixInSql => true;

        public override bool UseNamedPrefixInParameter => true;

        public override string NamedPrefix => "@";

        public override bool SupportsMultipleOpenReaders => false;
    }
}
