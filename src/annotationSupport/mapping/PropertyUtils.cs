/*
 * Fills in `HbmColumn` settings and NHibernate type names from a property's persistence
 * attributes. Callers create a column and then pass it through the index, unique, basic and type
 * handlers. Each handler adds to the column and leaves settings it does not touch unchanged.
 * `handlePropertyType` picks one strategy in priority order: temporal, then enumerated, then
 * `Lob`, then the plain class. It asks the configured dialect for the SQL type where one is
 * needed.
 */
using System;
using NPersistence.NHibernate.annotationSupport.mapping;
using System.Data;
using NPersistence.Ext;
using NPersistence.NHibernate.annotationSupport;
namespace NPersistence.NHibernate.src.annotationSupport.mapping
{
	class PropertyUtils
	{
		internal static void handleColumn(PropertyHelper propertyInfo, ref object[] items) {
			Column column = propertyInfo.findColumn(true);
			items = new HbmColumn[] { new HbmColumn(column, propertyInfo) };
		}
		internal static void handleIndex(PropertyHelper propertyInfo, HbmColumn hbmCol) {
			NPersistence.Ext.Index index = propertyInfo.getSingleAttribute<NPersistence.Ext.Index>();
			if (index != null) {
				// An unnamed index gets a generated name written back onto the attribute, so later
				// reads see the same name. If the counter returns 3, the name is "3_ix".
				if (String.IsNullOrEmpty(index.Name))
					index.Name = MappingUtils.getNextIndexCounter() + "_ix";
				// Several indexes on one column are comma-joined, for example "a_ix" then "b_ix"
				// becomes "a_ix,b_ix".
				hbmCol.index = String.IsNullOrEmpty(hbmCol.index) ? index.Name : hbmCol.index + "," + index.Name;
			}
		}
		internal static void handleUniqueConstrains(PropertyHelper propertyInfo, HbmColumn hbmCol) {
			NPersistence.Ext.Unique[] uniqueProps = propertyInfo.getAttributeArr<NPersistence.Ext.Unique>();
			if (uniqueProps != null) {
				foreach (NPersistence.Ext.Unique unique in uniqueProps) {
					// An unnamed `Unique` marks the column itself unique. Named ones are
					// comma-joined into `uniquekey`. The `Specified` flag is needed so the XML
					// serializer emits the attribute.
					if (String.IsNullOrEmpty(unique.Name)) {
						hbmCol.unique = true;
						hbmCol.uniqueSpecified = true;
					} else {
						hbmCol.uniquekey = String.IsNullOrEmpty(hbmCol.uniquekey) ? unique.Name : hbmCol.uniquekey + "," + unique.Name;
					}
				}
			}
		}
		internal static void handleBasic(PropertyHelper propertyInfo, HbmColumn hbmCol, ref bool lazy) {
			Basic basic = propertyInfo.getSingleAttribute<Basic>();
			if (basic != null) {
				// Only `EAGER` clears `lazy`; otherwise the caller's value is kept. A non-optional
				// `Basic` makes the column not-null.
				if (basic.Fetch == FetchType.EAGER)
					lazy = false;
				if (!basic.Optional) {
					hbmCol.notnull = true;
					hbmCol.notnullSpecified = true;
				}
			}
		}
		internal static String getEnumType(EnumType enumType, Type enumClass) {
			if (enumType == EnumType.STRING) {
				Type enumStringType = typeof(global::NHibernate.Type.EnumStringType);
				// `STRING` yields the generic `EnumStringType` closed over the enum class,
				// followed by its assembly name. Any other `EnumType` returns the enum class
				// itself.
				return enumStringType.FullName + "`1[[" + MappingUtils.getStringClassDef(enumClass) + "]]," + enumStringType.Assembly.GetName().Name;
			}
			return MappingUtils.getStringClassDef(enumClass);
		}
		internal static DbType getTemporalSqlType(TemporalType temporal) {
			// `DATE` maps to `Date`, `TIME` maps to `Time`, and any other value maps to
			// `DateTime`.
			if (temporal == TemporalType.DATE)
				return DbType.Date;
			if (temporal == TemporalType.TIME)
				return DbType.Time;
			return DbType.DateTime;
		}
		internal static void handlePropertyType(PropertyHelper propertyInfo, Type type, HbmColumn hbmCol, ref string typeName, bool isMapKey) { 
			TemporalType? temporal = null;
			EnumType? enumerated = null;
			// Map keys read the `MapKey*` attributes, while other properties read `Temporal` and
			// `Enumerated`. In both cases the temporal attribute wins if both are present.
			if (isMapKey) {
				MapKeyTemporal mapKeyTemporal = propertyInfo.getSingleAttribute<MapKeyTemporal>();
				if (mapKeyTemporal != null)
					temporal = mapKeyTemporal.Value;
				else {
					MapKeyEnumerated mapKeyEnumerated = propertyInfo.getSingleAttribute<MapKeyEnumerated>();
					if (mapKeyEnumerated != null)
						enumerated = mapKeyEnumerated.Value;
				}
			} else {
				Temporal tp = propertyInfo.getSingleAttribute<Temporal>();
				if (tp != null)
					temporal = tp.Value;
				else {
					Enumerated em = propertyInfo.getSingleAttribute<Enumerated>();
					if (em != null)
						enumerated = em.Value;
				}
			}
			if (temporal != null) {
				typeName = MappingUtils.getStringClassDef(type);
				DbType dbType = getTemporalSqlType(temporal.Value);
				global::NHibernate.Dialect.Dialect dialect = AnnotaionConfig.getInstance(null).getDialect();
				hbmCol.sqltype = dialect.GetLongestTypeName(dbType);
			} else if (enumerated != null) {
				typeName = getEnumType(enumerated.Value, type);
			} else {
				// A `Lob` on a string or char array becomes `StringClob` with the dialect's
				// longest string type. Any other `Lob` becomes "binary".
				Lob lob = propertyInfo.getSingleAttribute<Lob>();
				if (lob != null) {
					if (typeof(string).IsAssignableFrom(type) ||
						typeof(char[]).IsAssignableFrom(type)) {
						typeName = "StringClob";
						global::NHibernate.Dialect.Dialect dialect = AnnotaionConfig.getInstance(null).getDialect();
						hbmCol.sqltype = dialect.GetLongestTypeName(DbType.String);
					} else
						typeName = "binary";
				} else
					typeName = MappingUtils.getStringClassDef(type);
			}
		}
	}
}
