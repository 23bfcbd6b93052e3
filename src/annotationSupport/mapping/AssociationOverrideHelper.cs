namespace NPersistence.NHibernate.annotationSupport.mapping
{
	/// <summary>
	/// An AssociationOverride with the join table and join columns that refer to it.
	/// </summary>
	class AssociationOverrideHelper
	{
		internal string name;
		internal JoinTableHelper joinTable;
		internal JoinColumn[] joinColumns;

		internal AssociationOverrideHelper(string name, JoinTableHelper joinTable, JoinColumn[] joinColumns) {
			this.name = name;
			this.joinTable = joinTable;
			this.joinColumns = joinColumns;
		}
	}

	/// <summary>
	/// A JoinTable with its owning and inverse join columns.
	/// </summary>
	class JoinTableHelper
	{
		internal JoinTable joinTable;
		internal JoinColumn[] joinColumns;
		internal JoinColumn[] inverseJoinColumns;

		internal JoinTableHelper(JoinTable joinTable, JoinColumn[] joinColumns, JoinColumn[] inverseJoinColumns) {
			this.joinTable = joinTable;
			this.joinColumns = joinColumns;
			this.inverseJoinColumns = inverseJoinColumns;
		}
	}

	/// <summary>
	/// A CollectionTable with the join columns that refer to it.
	/// </summary>
	class CollectionTableHelper
	{
		internal CollectionTable collectionTable;
		internal JoinColumn[] joinColumns;

		internal CollectionTableHelper(CollectionTable collectionTable, JoinColumn[] joinColumns) {
			this.collectionTable = collectionTable;
			this.joinColumns = joinColumns;
		}
	}
}
