using System;

namespace NPersistence.NHibernate.annotationSupport.mapping
{
	/// <summary>
	/// Helpers for the target side of relationships.
	/// </summary>
	class RelationUtils
	{
		/// <summary>
		/// The given target type wins; otherwise an array's element type, a generic collection's
		/// last type argument (a dictionary's value), else the property's own type.
		/// </summary>
		internal static Type getRelationTargetEntity(Type targetEntity, PropertyHelper propertyInfo) {
			if (targetEntity != null)
				return targetEntity;
			Type type = propertyInfo.PropertyType;
			if (type.IsArray)
				return type.GetElementType();
			if (type.IsGenericType && MappingUtils.isCollection(type)) {
				Type[] genericArgs = type.GetGenericArguments();
				return genericArgs[genericArgs.Length - 1];
			}
			return type;
		}
	}
}
