/*
 * Checks callback support end to end, then its registration rules. The first test maps Item with
 * its subclass Book, lets AnnotaionConfig register their callback methods and adds an Auditor
 * method as an external callback. It then saves, updates and deletes a Book in separate sessions
 * on one in-memory SQLite connection and compares the order logged in Item.log. The second test
 * passes CallbackHandler.registerCallback methods that each break one rule and matches the message
 * of the PersistenceException thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Tool.hbm2ddl;
using NPersistence.Exceptions;
using NPersistence.Ext.Callback;
using NPersistence.NHibernate.annotationSupport;
using NPersistence.NHibernate.Event;
using NPersistence.NHibernate.Example;
using Xunit;

namespace NPersistence.NHibernate.Tests
{
	public class Item
	{
		/// <summary>
		/// The list is static, so every Item and Book writes to it; the first assertion reads it
		/// whole, before any clearing.
		/// </summary>
		public static List<string> log = new List<string>();
		public int Id { get; set; }
		public string Label { get; set; }
		[PrePersist] void prePersist() { log.Add("Item.prePersist"); }
		[PostPersist] void postPersist() { log.Add("Item.postPersist"); }
		[PostLoad] void postLoad() { log.Add("Item.postLoad"); }
		[PreUpdate] void preUpdate() { log.Add("Item.preUpdate"); }
		[PostUpdate] void postUpdate() { log.Add("Item.postUpdate"); }
		[PreRemove] void preRemove() { log.Add("Item.preRemove"); }
		[PostRemove] void postRemove() { log.Add("Item.postRemove"); }
	}

	public class Book : Item
	{
		[PrePersist] void checkTitle() { log.Add("Book.checkTitle"); }
		[PostLoad] void afterLoad() { log.Add("Book.afterLoad"); }
	}

	/// <summary>
	/// An external callback: it is registered with an Auditor instance, so CallbackMethod invokes
	/// onSave on that object with the entity as its one argument.
	/// </summary>
	public class Auditor
	{
		public List<Item> saved = new List<Item>();
		public void onSave(Item item) { saved.Add(item); }
	}

	public class CallbackTests
	{
		/// <summary>
		/// Book is a subclass stored in Item's table and told apart by the Kind column. Because the
		/// mapping gives Book a superclass, registerCallbacks links Book to Item through
		/// registerHierarchyCallback.
		/// </summary>
		const string mapping = @"<hibernate-mapping xmlns='urn:nhibernate-mapping-2.2' assembly='NPersistence.NHibernate.Tests' namespace='NPersistence.NHibernate.Tests' default-lazy='false'>
  <class name='Item'><id name='Id'><generator class='native'/></id><discriminator column='Kind' type='string'/><property name='Label'/>
    <subclass name='Book'/></class></hibernate-mapping>";

		[Fact]
		public void callbacksRunInsideSessions() {
			Configuration configuration = new Configuration()
				.SetProperty(global::NHibernate.Cfg.Environment.Dialect, typeof(SQLiteDialect).AssemblyQualifiedName)
				.SetProperty(global::NHibernate.Cfg.Environment.ConnectionDriver, typeof(SqliteDriver).AssemblyQualifiedName)
				.SetProperty(global::NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "none");
			configuration.AddInputStream(new MemoryStream(Encoding.UTF8.GetBytes(mapping)), "Items.hbm.xml");
			AnnotaionConfig.getInstance(configuration);
			Auditor auditor = new Auditor();
			CallbackHandler.registerCallback(typeof(PostPersist), typeof(Book), auditor, typeof(Auditor).GetMethod("onSave"));

			using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:")) {
				connection.Open();
				new SchemaExport(configuration).Execute(false, true, false, connection, null);
				ISessionFactory sessionFactory = configuration.BuildSessionFactory();
				Book book = new Book() { Label = "first" };
				inSession(sessionFactory, connection, session => session.Save(book));
				// For a save, Book's own PrePersist runs before Item's; Book has no PostPersist,
				// and the Auditor callback adds nothing to the log.
				Assert.Equal(new string[] { "Book.checkTitle", "Item.prePersist", "Item.postPersist" }, Item.log);
				Assert.Same(book, Assert.Single(auditor.saved));
				Item.log.Clear();
				inSession(sessionFactory, connection, session => session.Get<Book>(book.Id).Label = "second");
				// Each session loads the entity afresh, so Get<Item> with the Book's id again runs
				// Book.afterLoad before Item.postLoad.
				inSession(sessionFactory, connection, session => session.Delete(session.Get<Item>(book.Id)));
			}
			Assert.Equal(new string[] { "Book.afterLoad", "Item.postLoad", "Item.preUpdate", "Item.postUpdate",
				"Book.afterLoad", "Item.postLoad", "Item.preRemove", "Item.postRemove" }, Item.log);
		}

		static void inSession(ISessionFactory sessionFactory, SqliteConnection connection, Action<ISession> work) {
			using (ISession session = sessionFactory.WithOptions().Connection(connection).OpenSession())
			using (ITransaction transaction = session.BeginTransaction()) {
				work(session);
				transaction.Commit();
			}
		}

		public class Rules
		{
			public int nonVoid() { return 0; }
			public void withParameter(Rules rules) { }
			public static void isStatic() { }
			public void first() { }
			public void second() { }
			public void noParameter() { }
			public void twoParameters(Rules a, Rules b) { }
			public void wrongType(string text) { }
		}

		static string refused(object listener, string method) {
			return Assert.Throws<PersistenceException>(() => CallbackHandler.registerCallback(typeof(PreUpdate), typeof(Rules), listener, typeof(Rules).GetMethod(method))).Message;
		}

		[Fact]
		public void registrationRulesRefuseBadCallbacks() {
			Assert.Contains("should be void", refused(null, "nonVoid"));
			Assert.Contains("should not take any parameters", refused(null, "withParameter"));
			Assert.Contains("should not be static", refused(null, "isStatic"));
			// first registers; second is then refused for the same event and entity type, and the
			// expected text is the exception's wording as it stands.
			CallbackHandler.registerCallback(typeof(PreUpdate), typeof(Rules), null, typeof(Rules).GetMethod("first"));
			Assert.Contains("more than than one callback", refused(null, "second"));
			// With a listener object the callback must take exactly one parameter, and it must be
			// of the entity type: wrongType takes a string where Rules is expected.
			Assert.Contains("exactly one parameter", refused(new Rules(), "noParameter"));
			Assert.Contains("exactly one parameter", refused(new Rules(), "twoParameters"));
			Assert.Contains("the entity type", refused(new Rules(), "wrongType"));
			// An attribute type that is not a callback is accepted without error, even on a
			// non-void method; registerCallbacks relies on this when it passes every attribute of
			// a method.
			CallbackHandler.registerCallback(typeof(Entity), typeof(Rules), null, typeof(Rules).GetMethod("nonVoid"));
		}
	}
}
