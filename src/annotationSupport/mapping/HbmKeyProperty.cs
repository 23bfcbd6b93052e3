using NPersistence.NHibernate.src.annotationSupport.mapping;

namespace NPersistence.NHibernate.annotationSupport.mapping
{
	/// <summary>
	/// A key-property of a composite map key, built from one property of the key class; it stands
	/// in NHibernate's mapping tree, where applyUniqueConstraints finds it.
	/// </summary>
	public class HbmKeyProperty : global::NHibernate.Cfg.MappingSchema.HbmKeyProperty
	{
		public HbmKeyProperty() {
		}

		/// <summary>
		/// Takes the property's name, its one column and its type.
		/// </summary>
		public HbmKeyProperty(PropertyHelper propertyInfo)
			: this() {
			name = propertyInfo.Name;
			HbmColumn hbmCol = new HbmColumn(propertyInfo.findColumn(true), propertyInfo);
			column = new HbmColumn[] { hbmCol };
			PropertyUtils.handlePropertyType(propertyInfo, propertyInfo.PropertyType, hbmCol, ref type1, false);
		}
	}
}
