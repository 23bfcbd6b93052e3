/*
 * Saves, changes and deletes two entities in an in-memory SQLite database, so their callback
 * methods print as NHibernate fires them, then prints how the Name property's attributes map to a
 * column. Main builds the configuration, adds the embedded mapping and passes it to
 * AnnotaionConfig before the session factory is built. inSession gives each step its own session
 * and transaction, all on one shared connection.
 */
using System;
using System.Reflection;
using Microsoft.Data.Sqlite;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Tool.hbm2ddl;
using NPersistence.Ext;
using NPersistence.Ext.Callback;
using NPersistence.NHibernate.annotationSupport;
using NPersistence.NHibernate.annotationSupport.mapping;
using NPersistence.NHibernate.packaging;
using NPersistence.NHibernate.src.annotationSupport.mapping;

namespace NPersistence.NHibernate.Example
{
	public class Shape
	{
		public int Id { get; set; }

		[Column(Name = "shape_name"), Unique, Basic(Optional = false)]
		public string Name { get; set; }

		/// <summary>
		/// The callback methods are private; registerCallbacks still finds them because it asks for
		/// declared non-public instance methods.
		/// </summary>
		[PrePersist]
		void beforeSave() { Console.WriteLine("  PrePersist  Shape.beforeSave   " + Name); }

		[PostPersist]
		void afterSave() { Console.WriteLine("  PostPersist Shape.afterSave    " + Name + " has id " + Id); }

		[PostLoad]
		void afterLoad() { Console.WriteLine("  PostLoad    Shape.afterLoad    " + Name); }

		[PreUpdate]
		void beforeUpdate() { Console.WriteLine("  PreUpdate   Shape.beforeUpdate " + Name); }

		[PostUpdate]
		void afterUpdate() { Console.WriteLine("  PostUpdate  Shape.afterUpdate  " + Name); }

		[PreRemove]
		void beforeDelete() { Console.WriteLine("  PreRemove   Shape.beforeDelete " + Name); }

		[PostRemove]
		void afterDelete() { Console.WriteLine("  PostRemove  Shape.afterDelete  " + Name); }
	}

	public class Circle : Shape
	{
		public double Radius { get; set; }

		[PrePersist]
		void checkRadius() { Console.WriteLine("  PrePersist  Circle.checkRadius " + Radius); }
	}

	class Program
	{
		static void Main() {
			// Setting Hbm2ddlKeyWords to none stops NHibernate from reading reserved words from
			// database metadata when the session factory is built.
			Configuration configuration = new Configuration()
				.SetProperty(global::NHibernate.Cfg.Environment.Dialect, typeof(SQLiteDialect).AssemblyQualifiedName)
				.SetProperty(global::NHibernate.Cfg.Environment.ConnectionDriver, typeof(SqliteDriver).AssemblyQualifiedName)
				.SetProperty(global::NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "none");
			NamedInputStream mapping = new NamedInputStream("Shapes.hbm.xml", Assembly.GetExecutingAssembly().GetManifestResourceStream("Shapes.hbm.xml"));
			configuration.AddInputStream(mapping.getStream(), mapping.getName());
			// This must follow AddInputStream, since registerCallbacks walks only the classes
			// already in ClassMappings. It must come before BuildSessionFactory so the appended
			// listeners are in place.
			AnnotaionConfig.getInstance(configuration);

			// An in-memory database lives only while its connection is open, so the schema and
			// every session use this one connection.
			using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:")) {
				connection.Open();
				new SchemaExport(configuration).Execute(false, true, false, connection, null);
				ISessionFactory sessionFactory = configuration.BuildSessionFactory();
				Shape square = new Shape() { Name = "square" };
				Circle ring = new Circle() { Name = "ring", Radius = 2 };
				Console.WriteLine("Save a shape and a circle:");
				inSession(sessionFactory, connection, session => { session.Save(square); session.Save(ring); });
				Console.WriteLine("Change the circle:");
				// Loading prints PostLoad; the changed Radius is flushed at commit, which prints
				// PreUpdate and PostUpdate.
				inSession(sessionFactory, connection, session => session.Get<Circle>(ring.Id).Radius = 3);
				Console.WriteLine("Delete the shape:");
				inSession(sessionFactory, connection, session => session.Delete(session.Get<Shape>(square.Id)));
			}

			PropertyHelper name = new PropertyHelper(typeof(Shape).GetProperty("Name"));
			object[] columns = null;
			PropertyUtils.handleColumn(name, ref columns);
			HbmColumn column = (HbmColumn) columns[0];
			bool lazy = false;
			PropertyUtils.handleBasic(name, column, ref lazy);
			string typeName = null;
			PropertyUtils.handlePropertyType(name, name.PropertyType, column, ref typeName, false);
			Console.WriteLine("Shape.Name maps to column " + column.name + " (unique " + column.unique + ", not null " + column.notnull + "), type " + typeName);
		}

		/// <summary>
		/// Commit flushes the session, and the update and delete callbacks run then; if work
		/// throws, Commit is skipped and disposing the transaction rolls it back.
		/// </summary>
		static void inSession(ISessionFactory sessionFactory, SqliteConnection connection, Action<ISession> work) {
			using (ISession session = sessionFactory.WithOptions().Connection(connection).OpenSession())
			using (ITransaction transaction = session.BeginTransaction()) {
				work(session);
				transaction.Commit();
			}
		}
	}
}
