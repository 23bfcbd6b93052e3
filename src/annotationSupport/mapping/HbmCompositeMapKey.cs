/*
 * Builds the XML-serializable `composite-map-key` element of an NHibernate mapping from the class
 * used as a map key. The constructor walks the key class's properties as seen through the holding
 * property and turns each simple one into a key-property item. The unused mapping members are
 * exposed as properties that return null.
 */
using NHibernate.Cfg.MappingSchema;

namespace NPersistence.NHibernate.annotationSupport.mapping
{
	[global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:nhibernate-mapping-2.2")]
	[global::System.Xml.Serialization.XmlRootAttribute("composite-map-key", Namespace="urn:nhibernate-mapping-2.2", IsNullable=false)]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("HbmXsd", "3.0.0.1001")]
	[global::System.SerializableAttribute()]
	[global::System.Diagnostics.DebuggerStepThroughAttribute()]
	[global::System.ComponentModel.DesignerCategoryAttribute("code")]
	public class HbmCompositeMapKey {
		
		/// <summary>
		/// The element name depends on each item's runtime type, but the mapping constructor only
		/// ever adds `HbmKeyProperty` instances.
		/// </summary>
		[global::System.Xml.Serialization.XmlElementAttribute("key-many-to-one", typeof(HbmKeyManyToOne))]
		[global::System.Xml.Serialization.XmlElementAttribute("key-property", typeof(HbmKeyProperty))]
		public object[] Items;

		[global::System.Xml.Serialization.XmlAttributeAttribute()]
		public string @class;

		public HbmCompositeMapKey() {
		}

		public HbmCompositeMapKey(PropertyHelper holdingProperty, System.Type mapKeyClass)
			: this() {
			@class = MappingUtils.getStringClassDef(mapKeyClass);
			System.Collections.Generic.List<object> props = new System.Collections.Generic.List<object>();
			// Arrays, collections, `Transient`, `OneToOne` and embeddable properties are skipped.
			// For example, a key class with a `string Code` and an `int[] Parts` yields a single
			// item for `Code`.
			foreach (PropertyHelper propertyInfo in MappingUtils.getProperties(mapKeyClass, holdingProperty)) {
				System.Type propertyType = propertyInfo.PropertyType;
				if (propertyType.IsArray)
					continue;
				if (MappingUtils.isCollection(propertyType))
					continue;
				if (propertyInfo.getSingleAttribute<Transient>() != null)
					continue;
				if (propertyInfo.getSingleAttribute<OneToOne>() != null)
					continue;
				if (MappingUtils.isEmbeddable(propertyType))
					continue;
				props.Add(new HbmKeyProperty(propertyInfo));
			}
			Items = props.ToArray();
		}
		public string Class {
			get {
				return @class;
			}
		}
		/// <summary>
		/// `Parent`, `EmbeddedNode` and `Name` always return null, since a map key has none of
		/// them.
		/// </summary>
		public HbmParent Parent {
			get {
				return null;
			}
		}
		public string EmbeddedNode {
			get {
				return null;
			}
		}
		public string Name {
			get {
				return null;
			}
		}
	}
}
