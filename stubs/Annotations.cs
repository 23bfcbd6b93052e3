// Stand-in for the outside annotation API (namespace NPersistence) that src/ reads; no registry
// serves it. Only the members that src/ and its callers use are here.
using System;

namespace NPersistence
{
	public class Entity : Attribute { }
	public class Embeddable : Attribute { }
	public class MappedSuperclass : Attribute { }
	public class Id : Attribute { }
	public class EmbeddedId : Attribute { }
	public class Transient : Attribute { }
	public class Lob : Attribute { }
	public class OneToOne : Attribute { }
	public class Table : Attribute { public string Name { get; set; } }
	public class IdClass : Attribute { public Type Value { get; set; } }
	public class Column : Attribute { public string Name { get; set; } }
	public class CollectionTable : Attribute { public string Name { get; set; } }
	public class MapKey : Attribute { public string Name { get; set; } }
	public class MapKeyClass : Attribute { public Type Value { get; set; } }
	public class DiscriminatorValue : Attribute { public string Value { get; set; } }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
	public class JoinColumn : Attribute
	{
		public string Name { get; set; }
		public string ReferencedColumnName { get; set; }
		public string AttributeRef { get; set; }
		public bool Inverse { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
	public class JoinTable : Attribute
	{
		public string Name { get; set; }
		public string AssociationOverrideRef { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
	public class AssociationOverride : Attribute { public string Name { get; set; } }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
	public class AttributeOverride : Attribute { public string Name { get; set; } }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
	public class UniqueConstraint : Attribute
	{
		public string Name { get; set; }
		public string TableRef { get; set; }
		public string[] ColumnNames { get; set; }
	}

	public enum CascadeType { All, Persist, Merge, Remove, Refresh, Detach }
	public class OneToMany : Attribute { public bool OrphanRemoval { get; set; } }

	public enum FetchType { LAZY, EAGER }
	public class Basic : Attribute
	{
		public FetchType Fetch { get; set; }
		public bool Optional { get; set; } = true;
	}

	public enum TemporalType { DATE, TIME, TIMESTAMP }
	public class Temporal : Attribute { public TemporalType Value { get; set; } }
	public class MapKeyTemporal : Attribute { public TemporalType Value { get; set; } }

	public enum EnumType { ORDINAL, STRING }
	public class Enumerated : Attribute { public EnumType Value { get; set; } }
	public class MapKeyEnumerated : Attribute { public EnumType Value { get; set; } }

	public enum InheritanceType { SingleTable, Joined, TablePerClass }
	public class Inheritance : Attribute { public InheritanceType Strategy { get; set; } }

	public enum DiscriminatorType { String, Char, Class }
	public class DiscriminatorColumn : Attribute { public DiscriminatorType DiscriminatorType { get; set; } }
}

namespace NPersistence.Exceptions
{
	public class PersistenceException : Exception
	{
		public PersistenceException(string message) : base(message) { }
	}
}

namespace NPersistence.Ext
{
	public class Index : Attribute { public string Name { get; set; } }

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class Unique : Attribute { public string Name { get; set; } }
}

namespace NPersistence.Ext.Callback
{
	[AttributeUsage(AttributeTargets.Method)] public class PrePersist : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class PostPersist : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class PostLoad : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class PreUpdate : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class PostUpdate : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class PreRemove : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class PostRemove : Attribute { }
}
