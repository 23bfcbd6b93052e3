/*
 * Pins down what MappingUtils reads from the mapping attributes, using small fixture classes. The
 * tests cover primary keys and their types, property lookup through embeddables, and table and
 * join table names. They also cover inheritance strategy, discriminator values, join columns, join
 * and collection tables, and the key class of dictionary properties. Each test calls the static
 * helpers directly on types, with no configuration or database, and asserts the expected values or
 * exception type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NPersistence.Exceptions;
using NPersistence.NHibernate.annotationSupport.mapping;
using Xunit;

namespace NPersistence.NHibernate.Tests
{
	/// <summary>
	/// An embeddable whose City maps to the column town; Person.Home and Club.Address embed it, and
	/// findPropertyType walks into it for the path Home.City.
	/// </summary>
	[Embeddable]
	public class Address
	{
		[Column(Name = "town")]
		public string City { get; set; }
	}

	/// <summary>
	/// A mapped superclass: Person and Club inherit its properties, which getProperties marks with
	/// isOnMappedSuperclass.
	/// </summary>
	[MappedSuperclass]
	public class Named
	{
		[Id]
		public int Id { get; set; }
		public string Name { get; set; }
		public List<Person> Members { get; set; }
	}

	/// <summary>
	/// The table name persons feeds derived names: the Person-to-Club join table is expected as
	/// persons_Club and the Nicknames collection table as persons_Nicknames.
	/// </summary>
	[Entity, Table(Name = "persons")]
	public class Person : Named
	{
		public Address Home { get; set; }
		/// <summary>
		/// The unnamed collection table takes a derived name. Of the two join columns, only
		/// person_id, whose AttributeRef equals that name, is expected to be kept.
		/// </summary>
		[CollectionTable]
		[JoinColumn(Name = "person_id", AttributeRef = "persons_Nicknames"), JoinColumn(Name = "ignored", AttributeRef = "x")]
		public List<string> Nicknames { get; set; }
		[JoinTable]
		public List<Club> Clubs { get; set; }
		[MapKeyClass(Value = typeof(string))]
		public Dictionary<string, Club> ByClass { get; set; }
		[MapKey(Name = "Name")]
		public Dictionary<string, Person> ByName { get; set; }
		public Dictionary<int, Person> ById { get; set; }
		public Dictionary<long, string> Plain { get; set; }
		[MapKeyClass]
		public Dictionary<string, Club> NoClass { get; set; }
		[MapKey(Name = "Name")]
		public Dictionary<int, Person> WrongKey { get; set; }
		public System.Collections.Hashtable Untyped { get; set; }
	}

	/// <summary>
	/// Club overrides the Members association of Named. The class-level JoinTable points at the
	/// override by AssociationOverrideRef, and both join columns point at that table by
	/// AttributeRef, with Inverse marking the member side.
	/// </summary>
	[Entity, AssociationOverride(Name = "Members"), JoinTable(Name = "club_members", AssociationOverrideRef = "Members")]
	[JoinColumn(Name = "club_id", AttributeRef = "club_members"), JoinColumn(Name = "member_id", AttributeRef = "club_members", Inverse = true)]
	public class Club : Named
	{
		/// <summary>
		/// The override name Place lets a join column that references Place resolve to this Address
		/// property.
		/// </summary>
		[AttributeOverride(Name = "Place")]
		public Address Address { get; set; }
	}

	/// <summary>
	/// IdClass without an Id property: getPKType is expected to return the IdClass type with a null
	/// property name.
	/// </summary>
	[Entity, IdClass(Value = typeof(MapKeyClassSample))]
	public class Keyed { }

	[Entity]
	public class EmbeddedKeyed
	{
		[EmbeddedId]
		public MapKeyClassSample Key { get; set; }
	}

	/// <summary>
	/// Only the root declares the discriminator column. Car and Truck are direct subclasses, Van
	/// sits below Truck with its own value, and Boat uses joined tables.
	/// </summary>
	[Entity, DiscriminatorColumn(DiscriminatorType = DiscriminatorType.Char)]
	public class Vehicle { }
	[Entity]
	public class Car : Vehicle { }
	[Entity]
	public class Truck : Vehicle { }
	[Entity, DiscriminatorValue(Value = "V")]
	public class Van : Truck { }
	[Entity, Inheritance(Strategy = InheritanceType.Joined)]
	public class Boat { }

	public class EntityMappingTests
	{
		static PropertyHelper property(Type type, string name) {
			return MappingUtils.getProperties(type, null).First(p => p.Name == name);
		}

		[Fact]
		public void entityLookupsReadTheAnnotations() {
			string pkName;
			Assert.Equal(typeof(int), MappingUtils.getPKType(typeof(Person), out pkName));
			Assert.Equal("Id", pkName);
			Assert.Equal(typeof(MapKeyClassSample), MappingUtils.getPKType(typeof(Keyed), out pkName));
			Assert.Null(pkName);
			Assert.Equal(typeof(MapKeyClassSample), MappingUtils.getPKType(typeof(EmbeddedKeyed), out pkName));
			Assert.Equal("Key", pkName);
			// Address has no identifier, so the lookup is expected to throw.
			Assert.Throws<InvalidOperationException>(() => MappingUtils.getPKType(typeof(Address), out pkName));

			Assert.Equal(typeof(string), MappingUtils.findPropertyType("Home.City", typeof(Person)));
			Assert.Throws<ArgumentException>(() => MappingUtils.findPropertyType("Home.Street", typeof(Person)));

			PropertyHelper[] props = MappingUtils.getProperties(typeof(Person), null);
			Assert.Contains(props, p => p.Name == "Name" && p.isOnMappedSuperclass());
			Assert.Contains(props, p => p.Name == "Home" && !p.isOnMappedSuperclass());
			Assert.Equal("persons", MappingUtils.getEntityTableName(typeof(Person)));
			Assert.Equal("persons_Club", MappingUtils.getJoinTableName(typeof(Person), typeof(Club)));
		}

		[Fact]
		public void inheritanceAndDiscriminatorsFollowTheHierarchy() {
			DiscriminatorColumn disc;
			// Car inherits the root's Char column. Person, with neither Inheritance nor
			// DiscriminatorColumn, defaults to SingleTable with a String discriminator.
			Assert.Equal(InheritanceType.SingleTable, MappingUtils.getInheritenceType(typeof(Car), out disc));
			Assert.Equal(DiscriminatorType.Char, disc.DiscriminatorType);
			Assert.Equal(InheritanceType.Joined, MappingUtils.getInheritenceType(typeof(Boat), out disc));
			Assert.Null(disc);
			Assert.Equal(InheritanceType.SingleTable, MappingUtils.getInheritenceType(typeof(Person), out disc));
			Assert.Equal(DiscriminatorType.String, disc.DiscriminatorType);

			Assert.Equal("V", MappingUtils.getDiscriminatorValue(typeof(Van), disc));
			Assert.Equal("Person", MappingUtils.getDiscriminatorValue(typeof(Person), disc));
			// A Class discriminator is checked against one exact string for Car, so any change to
			// how that value is derived fails here.
			Assert.Equal("1300681442", MappingUtils.getDiscriminatorValue(typeof(Car), new DiscriminatorColumn() { DiscriminatorType = DiscriminatorType.Class }));
			// Only direct subclasses count, so Van, below Truck, is left out; ordering by name
			// removes any dependence on discovery order.
			Assert.Equal(new Type[] { typeof(Car), typeof(Truck) }, MappingUtils.FindSubClassesOf(typeof(Vehicle)).OrderBy(t => t.Name));
		}

		[Fact]
		public void charDiscriminatorsTellEntitiesApart() {
			DiscriminatorColumn disc = new DiscriminatorColumn() { DiscriminatorType = DiscriminatorType.Char };
			Assert.NotEqual(MappingUtils.getDiscriminatorValue(typeof(Car), disc), MappingUtils.getDiscriminatorValue(typeof(Truck), disc));
		}

		[Fact]
		public void relationshipsTakeJoinColumnsAndTables() {
			string propertyRef = null;
			// ReferencedColumnName TOWN matches the column town of the embedded Address, so
			// propertyRef becomes Home although the case differs.
			HbmColumn[] cols = MappingUtils.getJoinColumns(new JoinColumn[] { new JoinColumn() { Name = "home_town", ReferencedColumnName = "TOWN" } }, typeof(Person), ref propertyRef);
			Assert.Equal("home_town", cols[0].name);
			Assert.Equal("Home", propertyRef);
			// A join column without a name is expected to give null instead of an array.
			Assert.Null(MappingUtils.getJoinColumns(new JoinColumn[] { new JoinColumn() }, typeof(Person), ref propertyRef));
			propertyRef = null;
			Assert.Throws<PersistenceException>(() => MappingUtils.getJoinColumns(new JoinColumn[] { new JoinColumn() { Name = "c", ReferencedColumnName = "nowhere" } }, typeof(Person), ref propertyRef));

			JoinTableHelper overridden = MappingUtils.getJoinTable(property(typeof(Club), "Members"), typeof(Club), typeof(Person));
			Assert.Equal("club_members", overridden.joinTable.Name);
			Assert.Equal("club_id", overridden.joinColumns.Single().Name);
			Assert.Equal("member_id", overridden.inverseJoinColumns.Single().Name);
			JoinTableHelper named = MappingUtils.getJoinTable(property(typeof(Person), "Clubs"), typeof(Person), typeof(Club));
			Assert.Equal("persons_Club", named.joinTable.Name);

			CollectionTableHelper collTbl = MappingUtils.getCollectionTable(property(typeof(Person), "Nicknames"));
			Assert.Equal("persons_Nicknames", collTbl.collectionTable.Name);
			Assert.Equal("person_id", collTbl.joinColumns.Single().Name);
		}

		[Fact]
		public void attributeOverridesMatchColumnsWithoutRegardToCase() {
			string propertyRef = null;
			MappingUtils.getJoinColumns(new JoinColumn[] { new JoinColumn() { Name = "c", ReferencedColumnName = "Place" } }, typeof(Club), ref propertyRef);
			Assert.Equal("Address", propertyRef);
		}

		[Fact]
		public void mapKeyClassComesFromAnnotationsOrGenerics() {
			string keyName;
			Assert.Equal(typeof(string), MappingUtils.findMapKeyClass(property(typeof(Person), "ByClass"), typeof(Club), out keyName));
			Assert.Null(keyName);
			Assert.Equal(typeof(string), MappingUtils.findMapKeyClass(property(typeof(Person), "ByName"), typeof(Person), out keyName));
			Assert.Equal("Name", keyName);
			// ById has no key attribute: the key type comes from the generic argument, and the
			// expected key name is Id.
			Assert.Equal(typeof(int), MappingUtils.findMapKeyClass(property(typeof(Person), "ById"), typeof(Person), out keyName));
			Assert.Equal("Id", keyName);
			Assert.Equal(typeof(long), MappingUtils.findMapKeyClass(property(typeof(Person), "Plain"), typeof(string), out keyName));

			// Three cases are expected to throw: a MapKeyClass with no Value, a MapKey naming the
			// string property Name on an int-keyed dictionary, and a non-generic Hashtable.
			Assert.Throws<PersistenceException>(() => MappingUtils.findMapKeyClass(property(typeof(Person), "NoClass"), typeof(Club), out keyName));
			Assert.Throws<PersistenceException>(() => MappingUtils.findMapKeyClass(property(typeof(Person), "WrongKey"), typeof(Person), out keyName));
			Assert.Throws<PersistenceException>(() => MappingUtils.findMapKeyClass(property(typeof(Person), "Untyped"), typeof(string), out keyName));
		}

		[Fact]
		public void isCollectionChecksTheTypeItself() {
			Assert.True(MappingUtils.isCollection(typeof(ICollection<string>)));
			Assert.True(MappingUtils.isCollection(typeof(List<string>)));
			Assert.False(MappingUtils.isCollection(typeof(object)));
			// string implements IEnumerable<char>, yet it is expected not to count as a
			// collection.
			Assert.False(MappingUtils.isCollection(typeof(string)));
		}
	}
}
