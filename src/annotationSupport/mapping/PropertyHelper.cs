using System;
using System.Reflection;

namespace NPersistence.NHibernate.annotationSupport.mapping
{
	/// <summary>
	/// Wraps a mapped property with where it was found: on a mapped superclass, or inside an
	/// embeddable reached through an embedding property.
	/// </summary>
	public class PropertyHelper
	{
		private PropertyInfo propertyInfo;

		private bool onMappedSuperclass;

		private PropertyHelper embeddingProperty;

		private string path;

		public PropertyHelper(PropertyInfo propertyInfo) {
			this.propertyInfo = propertyInfo;
		}

		public PropertyHelper(PropertyInfo propertyInfo, bool onMappedSuperclass)
			: this(propertyInfo) {
			this.onMappedSuperclass = onMappedSuperclass;
		}

		public PropertyHelper(PropertyInfo propertyInfo, PropertyHelper embeddingProperty, string path)
			: this(propertyInfo) {
			this.embeddingProperty = embeddingProperty;
			this.path = path;
		}

		public string Name {
			get { return propertyInfo.Name; }
		}

		public Type PropertyType {
			get { return propertyInfo.PropertyType; }
		}

		public Type ReflectedType {
			get { return propertyInfo.ReflectedType; }
		}

		public Type DeclaringType {
			get { return propertyInfo.DeclaringType; }
		}

		/// <summary>
		/// The property's attribute of the given type, or null when it has none.
		/// </summary>
		public T getSingleAttribute<T>() where T : Attribute {
			T[] arr = getAttributeArr<T>();
			return arr.Length > 0 ? arr[0] : null;
		}

		/// <summary>
		/// The property's attributes of the given type; empty when it has none.
		/// </summary>
		public T[] getAttributeArr<T>() where T : Attribute {
			return (T[]) propertyInfo.GetCustomAttributes(typeof(T), false);
		}

		public bool isOnMappedSuperclass() {
			return onMappedSuperclass;
		}

		/// <summary>
		/// Returns the embedding property; path is this property's dotted path inside it, e.g.
		/// "value.address".
		/// </summary>
		public PropertyHelper getEmbeddingProperty(out string path) {
			path = string.IsNullOrEmpty(this.path) ? Name : this.path + "." + Name;
			return embeddingProperty;
		}

		/// <summary>
		/// An unnamed Column attribute takes the property name in place. Without a Column
		/// attribute, createDefault gives a new one named after the property, otherwise null.
		/// </summary>
		public Column findColumn(bool createDefault) {
			Column col = getSingleAttribute<Column>();
			if (col == null) {
				return createDefault ? new Column() { Name = Name } : null;
			}
			if (string.IsNullOrEmpty(col.Name)) {
				col.Name = Name;
			}
			return col;
		}
	}
}
