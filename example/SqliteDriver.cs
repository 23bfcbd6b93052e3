using NHibernate.Driver;

namespace NPersistence.NHibernate.Example
{
	/// <summary>
	/// NHibernate driver for Microsoft.Data.Sqlite, which NHibernate 5.7 has none for: it names the
	/// provider's connection and command types, with '@' named parameters.
	/// </summary>
	public class SqliteDriver : ReflectionBasedDriver
	{
		public SqliteDriver()
			: base("Microsoft.Data.Sqlite", "Microsoft.Data.Sqlite.SqliteConnection", "Microsoft.Data.Sqlite.SqliteCommand") {
		}

		public override bool UseNamedPrefixInSql => true;

		public override bool UseNamedPrefixInParameter => true;

		public override string NamedPrefix => "@";

		public override bool SupportsMultipleOpenReaders => false;
	}
}
