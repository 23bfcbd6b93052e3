using NPersistence.NHibernate.src.annotationSupport.mapping;

namespace NPersistence.NHibernate.annotationSupport.mapping
{
	/// <summary>
	/// A mapping column built from a JoinColumn or a Column attribute; it stands in NHibernate's
	/// mapping tree, where applyUniqueConstraints finds it.
	/// </summary>
	public class HbmColumn : global::NHibernate.Cfg.MappingSchema.HbmColumn
	{
		public HbmColumn() {
		}

		internal HbmColumn(JoinColumn joinColumn)
			: this() {
			name = joinColumn.Name;
		}

		/// <summary>
		/// Takes the column's name, then the property's Index and Unique attributes.
		/// </summary>
		internal HbmColumn(Column column, PropertyHelper propertyInfo)
			: this() {
			name = column.Name;
			PropertyUtils.handleIndex(propertyInfo, this);
			PropertyUtils.handleUniqueConstrains(propertyInfo, this);
		}
	}
}
