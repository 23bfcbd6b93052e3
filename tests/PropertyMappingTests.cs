/*
 * Tests check how attribute-annotated properties become NHibernate mapping objects. They cover
 * column, basic and type handling, composite map keys built from a key class, cascade strings, and
 * unique constraints pushed into a tree of mapping objects. Sample and MapKeyClassSample only
 * carry attributes, which the tests read through reflection via property(). The assembly attribute
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using NHibernate.Cfg;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Dialect;
using Index = NPersistence.Ext.Index;
using Unique = NPersistence.Ext.Unique;
using NPersistence.NHibernate.annotationSupport;
using NPersistence.NHibernate.annotationSupport.mapping;
using NPersistence.NHibernate.src.annotationSupport.mapping;
using Xunit;
using HbmColumn = NPersistence.NHibernate.annotationSupport.mapping.HbmColumn;
using HbmKeyProperty = NPersistence.NHibernate.annotationSupport.mapping.HbmKeyProperty;
using HbmCompositeMapKey = NPersistence.NHibernate.annotationSupport.mapping.HbmCompositeMapKey;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NPersistence.NHibernate.Tests
{
	public enum Color { Red, Green }

	public class Sample
	{
		/// <summary>
		/// The bare Unique plus two named Unique attributes are expected to yield both the unique
		/// flag and the key list "uk_a,uk_b".
		/// </summary>
		[Column(Name = "created_at"), Index, Unique, Unique(Name = "uk_a"), Unique(Name = "uk_b"), Basic(Optional = false), Temporal(Value = TemporalType.DATE)]
		public DateTime Created { get; set; }
		[Enumerated(Value = EnumType.STRING)]
		public Color Color { get; set; }
		[Lob]
		public string Text { get; set; }
		[Lob]
		public byte[] Data { get; set; }
		public Dictionary<MapKeyClassSample, string> ByKey { get; set; }
	}

	/// <summary>
	/// Only Code and Number are plain simple properties here; the transient, list, array,
	/// one-to-one and Address members let the composite key test check that those kinds are left
	/// out.
	/// </summary>
	public class MapKeyClassSample
	{
		[Column(Name = "k_code")]
		public string Code { get; set; }
		public int Number { get; set; }
		[Transient]
		public string Scratch { get; set; }
		public List<int> Items { get; set; }
		public int[] Values { get; set; }
		[OneToOne]
		public Sample Other { get; set; }
		public Address Address { get; set; }
	}

	public class PropertyMappingTests
	{
		internal static PropertyHelper property(Type type, string name) {
			return new PropertyHelper(type.GetProperty(name));
		}

		[Fact]
		public void columnMappingTakesAttributesAndDialectTypes() {
			// The dialect is configured first because the type assertions below expect SQL Server
			// specific types, such as NVARCHAR(MAX) for a Lob string.
			AnnotaionConfig.getInstance(new Configuration().SetProperty("dialect", typeof(MsSql2008Dialect).AssemblyQualifiedName));
			PropertyHelper created = property(typeof(Sample), "Created");
			// items starts null and handleColumn fills it through the ref; its first element is
			// the column used by the later handlers.
			object[] items = null;
			PropertyUtils.handleColumn(created, ref items);
			HbmColumn col = (HbmColumn) items[0];
			// lazy starts true, and the assertion below expects handleBasic to leave it true.
			bool lazy = true;
			PropertyUtils.handleBasic(created, col, ref lazy);
			string typeName = null;
			PropertyUtils.handlePropertyType(created, created.PropertyType, col, ref typeName, false);
			Assert.Equal("created_at", col.name);
			Assert.EndsWith("_ix", col.index);
			Assert.True(col.unique && col.uniqueSpecified);
			Assert.Equal("uk_a,uk_b", col.uniquekey);
			Assert.True(col.notnull && col.notnullSpecified);
			Assert.True(lazy);
			Assert.Equal("DATE", col.sqltype);
			Assert.Equal(typeof(DateTime), Type.GetType(typeName));

			PropertyHelper color = property(typeof(Sample), "Color");
			// col and typeName are reused from Created; an enum marked STRING is expected to
			// resolve to EnumStringType of Color.
			PropertyUtils.handlePropertyType(color, color.PropertyType, col, ref typeName, false);
			Assert.Equal(typeof(global::NHibernate.Type.EnumStringType<Color>), Type.GetType(typeName));

			PropertyHelper text = property(typeof(Sample), "Text");
			// A fresh column keeps the DATE sqltype set for Created out of the Text assertion.
			col = new HbmColumn();
			PropertyUtils.handlePropertyType(text, text.PropertyType, col, ref typeName, false);
			Assert.Equal("StringClob", typeName);
			Assert.Equal("NVARCHAR(MAX)", col.sqltype);
			PropertyHelper data = property(typeof(Sample), "Data");
			// col is reused here, and a byte array marked Lob is expected to map to the plain
			// "binary" type name.
			PropertyUtils.handlePropertyType(data, data.PropertyType, col, ref typeName, false);
			Assert.Equal("binary", typeName);
		}

		[Fact]
		public void compositeMapKeyTakesOnlySimpleProperties() {
			HbmCompositeMapKey key = new HbmCompositeMapKey(property(typeof(Sample), "ByKey"), typeof(MapKeyClassSample));
			Assert.Equal(typeof(MapKeyClassSample), Type.GetType(key.Class));
			// Two items means the five non-simple members of MapKeyClassSample produced no key
			// property.
			Assert.Equal(2, key.Items.Length);
			HbmKeyProperty code = (HbmKeyProperty) key.Items[0];
			Assert.Equal("Code", code.name);
			Assert.Equal("k_code", code.column[0].name);
			Assert.Equal(typeof(string), Type.GetType(code.type1));
			HbmKeyProperty number = (HbmKeyProperty) key.Items[1];
			Assert.Equal("Number", number.name);
			// With no Column attribute, the column name falls back to the property name.
			Assert.Equal("Number", number.column[0].name);
			Assert.Equal(typeof(int), Type.GetType(number.type1));
		}

		[Fact]
		public void cascadeStringsFollowTheTypes() {
			// The expected order is delete-orphan from OrphanRemoval first, then persist, then
			// Remove as delete, then Detach as evict.
			Assert.Equal("delete-orphan,persist,delete,evict", CascadeTypeMapping.mapCascadeType(
				new CascadeType[] { CascadeType.Persist, CascadeType.Remove, CascadeType.Detach }, new OneToMany() { OrphanRemoval = true }));
			Assert.Equal("all,merge,refresh", CascadeTypeMapping.mapCascadeType(
				new CascadeType[] { CascadeType.All, CascadeType.Merge, CascadeType.Refresh }, new OneToMany()));
			// An empty cascade array gives null rather than an empty string.
			Assert.Null(CascadeTypeMapping.mapCascadeType(new CascadeType[0], new OneToOne()));
		}

		/// <summary>
		/// Two constraints target "people" and one targets "other"; only the first is named.
		/// </summary>
		[UniqueConstraint(Name = "uq_name", TableRef = "people", ColumnNames = new string[] { "name", "city" })]
		[UniqueConstraint(TableRef = "people", ColumnNames = new string[] { "name" })]
		[UniqueConstraint(Name = "uq_other", TableRef = "other", ColumnNames = new string[] { "code" })]
		class Constrained { }

		[Fact]
		public void uniqueConstraintsReachColumnsInTheMappingTree() {
			// A table name matching no constraint gives null.
			Assert.Null(MappingUtils.getUniqueConstraints(typeof(Constrained), ""));
			Dictionary<string, string> constraints = MappingUtils.getUniqueConstraints(typeof(Constrained), "people");
			Assert.Equal(2, constraints.Count);
			Assert.Equal("uq_name", constraints["city"]);
			// "name" belongs to both people constraints, so its entry joins "uq_name" with a
			// generated name that starts with "peopleuq".
			Assert.StartsWith("uq_name,peopleuq", constraints["name"]);

			HbmColumn propertyCol = new HbmColumn() { name = "city" };
			HbmColumn keyCol = new HbmColumn() { name = "name" };
			HbmColumn elementCol = new HbmColumn() { name = "name", uniquekey = "uk_old" };
			HbmColumn otherCol = new HbmColumn() { name = "code" };
			// The tree places columns in a property's items, a key's column array and a set
			// element's items.
			object[] tree = new object[] {
				new HbmProperty() { Items = new object[] { propertyCol, otherCol } },
				new HbmKey() { column = new HbmColumn[] { keyCol } },
				new HbmSet() { Item = new HbmElement() { Items = new object[] { elementCol } } }
			};
			MappingUtils.applyUniqueConstraints(constraints, tree);
			Assert.Equal("uq_name", propertyCol.uniquekey);
			Assert.Equal(constraints["name"], keyCol.uniquekey);
			// An existing uniquekey is kept, and the new keys are appended after a comma.
			Assert.Equal("uk_old," + constraints["name"], elementCol.uniquekey);
			// "code" only belongs to a constraint on table "other", so it gets no key.
			Assert.Null(otherCol.uniquekey);
		}
	}
}
