/*
 * Reads mapping attributes from CLR types by reflection and turns them into values for building
 * NHibernate hbm mappings: primary key types, table and join table names, join and collection
 * tables with their join columns, association overrides, inheritance strategy, discriminator
 * values, map key types and unique keys. getProperties is the shared property walk, and most other
 * methods work on the PropertyHelper wrappers it returns. getUniqueConstraints builds a map from
 * column name to unique-key names, and applyUniqueConstraints then pushes that map down a tree of
 * hbm items. Generated key names take numbers from one static counter, so those names depend on
 * the order of calls within the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NPersistence.NHibernate.annotationSupport.mapping;
using NPersistence.NHibernate.src.annotationSupport.mapping;
using NPersistence.NHibernate.Event;
using NHibernate.Cfg;
using NHibernate.Cfg.XmlHbmBinding;
using NHibernate.Type;
using NHibernate.UserTypes;
using NPersistence.NHibernate.packaging;
using NHibernate.Cfg.MappingSchema;
using NPersistence.Exceptions;

namespace NPersistence.NHibernate.annotationSupport.mapping {
    class MappingUtils {

	/// <summary>
	/// A static counter for generated unique-key names. It is never reset, so the first call to
	/// getNextIndexCounter returns 1 and each later call returns one more.
	/// </summary>
	private static int indexCounter = 0;

	internal static int getNextIndexCounter()
	{
	    indexCounter++;
	    return indexCounter;
	}

	#region Reflection

	/// <summary>
	/// A class-level IdClass wins and yields no property name, since that key spans several
	/// properties. Otherwise the method returns the first property found with Id or EmbeddedId. It
	/// scans getProperties(type, null), which leaves out properties inherited from an entity base
	/// class, so a subclass whose Id lives on such a base gets null type and name back.
	/// Non-entities throw.
	/// </summary>
	public static Type getPKType(Type type, out string pkPropertyName) {
	    if (!isEntity(type)) {
		throw new System.InvalidOperationException("only entities can have ID attributes and <" + type.Name + "> is not.");
	    }
	    IdClass[] idClassArr = (IdClass[]) type.GetCustomAttributes(typeof(IdClass), false);
	    if (idClassArr != null && idClassArr.Length > 0) {
		pkPropertyName = null;
		return idClassArr[0].Value;
	    }
	    foreach (PropertyHelper propertyInfo in getProperties(type, null)) {
		object[] idArr = propertyInfo.getAttributeArr<Id>();
		if (idArr != null && idArr.Length > 0) {
		    pkPropertyName = propertyInfo.Name;
		    return propertyInfo.PropertyType;
		}
		object[] embeddedArr = propertyInfo.getAttributeArr<EmbeddedId>();
		if (embeddedArr != null && embeddedArr.Length > 0) {
		    pkPropertyName = propertyInfo.Name;
		    return propertyInfo.PropertyType;
		}
	    }
	    pkPropertyName = null;
	    return null;
	}
	
	/// <summary>
	/// Resolves a dotted path one segment at a time. For "address.city" on Person, it splits into
	/// "address" and "city", finds the Address type, then recurses to return the type of city. The
	/// split limit of 2 keeps the rest of the path whole for the recursion. Only public properties
	/// are found, and a missing segment throws with the remaining path.
	/// </summary>
	public static Type findPropertyType(string propertyName, Type type)
	{
	    String[] nameSplit = propertyName.Split(new char[] {'.'}, 2);
       
	    PropertyInfo prop = type.GetProperty(nameSplit[0]);
	    if (prop == null) {
		throw new System.ArgumentException("Could not find property: " + propertyName);
	    }
	    if (nameSplit.Length == 1) {
		return prop.PropertyType;
	    } else {
		return findPropertyType(nameSplit[1], prop.PropertyType);
	    }
	}
	#endregion

	#region Utils
	/// <summary>
	/// Only an Entity attribute placed on the type itself counts (inherit is false), so a subclass
	/// without its own Entity attribute is not treated as an entity here.
	/// </summary>
	public static bool isEntity(Type type) {
	    Object[] entityArr = type.GetCustomAttributes(typeof(Entity), false);
	    if (entityArr != null && entityArr.Length > 0) {
		return true;
	    }
	    return false;
	}

	public static bool isEmbeddable(Type type) {
	    Object[] embeddableArr = type.GetCustomAttributes(typeof(Embeddable), false);
	    if (embeddableArr != null && embeddableArr.Length > 0) {
		return true;
	    }
	    return false;
	}

	public static string getStringClassDef(Type type) {
	    if (type == null)
		return null;
	    return type.FullName + ", " + type.Assembly.GetName().Name;
	}

	/// <summary>
	/// Matches on the names of the type and its interfaces, so any generic or non-generic list,
	/// collection, dictionary or Iesi set counts; object is no collection.
	/// </summary>
	public static bool isCollection(Type type) {
	    // The type itself is added so that a property declared as an interface, such as IList<T>,
	    // matches by its own name. object is removed because object.IsAssignableFrom holds for
	    // every type and would make any class a collection. Names match by substring, so
	    // "System.Collections.Generic.IList`1[...]" matches the IList entry.
	    IEnumerable<Type> interfaceArr = type.GetInterfaces().Append(type).Where(t => !t.Equals(typeof(object)));
	 
	    foreach (Type interfaceType in interfaceArr) {
		String interfaceStr = interfaceType.FullName;
		if (interfaceStr.Contains("Iesi.Collections.ISet") ||
		    interfaceStr.Contains("Iesi.Collections.Generic.ISet") ||
		    interfaceType.IsAssignableFrom(typeof(IUserCollectionType)) ||
		    interfaceStr.Contains("System.Collections.IList") ||
		    interfaceStr.Contains("System.Collections.Generic.IList") ||
		    interfaceStr.Contains("System.Collections.Generic.ICollection") ||
		    interfaceStr.Contains("System.Collections.ICollection") ||
		    interfaceStr.Contains("System.Collections.IDictionary") ||
		    interfaceStr.Contains("System.Collections.Generic.IDictionary"))
		{
		    return true;
		}
	    }
	    return false;
	}

	/// <summary>
	/// Turns both null and "" into null, so callers can test a single value for "not set".
	/// </summary>
	public static string getNotEmptyString(string str) {
	    if (string.IsNullOrEmpty(str)) {
		return null;
	    }
	    return str;
	}

	
	/// <summary>
	/// When a JoinColumn is passed it is changed in place and returned; a new one is made only for
	/// null. A missing name becomes the property name plus "_" plus the index, so property Owner
	/// with index 2 gives "Owner_2".
	/// </summary>
	internal static JoinColumn setJoinColumnDefaults(JoinColumn joinCol, PropertyHelper propertyInfo, int index) {
	    JoinColumn returnCol;
	    if (joinCol == null) {
		returnCol = new JoinColumn();
	    } else {
		returnCol = joinCol;
	    }
	    if (string.IsNullOrEmpty(returnCol.Name)) {
		returnCol.Name = propertyInfo.Name + "_" + index;
	    }
	    return returnCol;
	}

	/// <summary>
	/// Reads the overrides placed at class level, as used when a subclass redefines associations it
	/// inherits from a mapped superclass.
	/// </summary>
	internal static AssociationOverrideHelper getAssociationOverride(Type entity, string path) {
	    AssociationOverride[] assocOverArr = (AssociationOverride[])entity.GetCustomAttributes(typeof(AssociationOverride), false);
	    JoinColumn[] joinColArr = (JoinColumn[])entity.GetCustomAttributes(typeof(JoinColumn), false);
	    JoinTable[] joinTblArr = (JoinTable[])entity.GetCustomAttributes(typeof(JoinTable), false);

	    return getAssociationOverride(assocOverArr, joinColArr, joinTblArr, path);
	}

	/// <summary>
	/// Reads the overrides placed on a property, as used when the property embeds an embeddable
	/// that has associations.
	/// </summary>
	internal static AssociationOverrideHelper getAssociationOverride(PropertyHelper propertyInfo, string path) {
	    AssociationOverride[] assocOverArr = propertyInfo.getAttributeArr<AssociationOverride>();
	    JoinColumn[] joinColArr = propertyInfo.getAttributeArr<JoinColumn>();
	    JoinTable[] joinTblArr = propertyInfo.getAttributeArr<JoinTable>();
	    
	    return getAssociationOverride(assocOverArr, joinColArr, joinTblArr, path);
	}
	
	/// <summary>
	/// Picks the first override whose Name equals path exactly (case-sensitive). It collects the
	/// JoinColumns whose AttributeRef names that override, plus the first JoinTable whose
	/// AssociationOverrideRef names it. It returns null when no override matches, which lets
	/// callers fall back to the property's own attributes.
	/// </summary>
	private static AssociationOverrideHelper getAssociationOverride(AssociationOverride[] assocOverArr, JoinColumn[] joinColArr, JoinTable[] joinTblArr, string path) {
	    if (assocOverArr == null || assocOverArr.Length == 0) {
		return null;
	    }
	    foreach (AssociationOverride associationOverride in assocOverArr) {
		if (associationOverride.Name.Equals(path)) {
		    List<JoinColumn> associationColList = new List<JoinColumn>();
		    foreach (JoinColumn joinCol in joinColArr) {
			if (associationOverride.Name.Equals(joinCol.AttributeRef)) {
			    associationColList.Add(joinCol);
			}
		    }

		    JoinTableHelper returnJoinTable = null;
		    foreach (JoinTable joinTbl in joinTblArr) {
			if (associationOverride.Name.Equals(joinTbl.AssociationOverrideRef)) {
			    // Columns for the join table are matched by the table's own Name, not by the
			    // override name. One attribute set can therefore hold both kinds, told apart by
			    // AttributeRef.
			    returnJoinTable = getJoinTable(joinTbl, joinColArr);
			    break;
			}   
		    }
		    return new AssociationOverrideHelper(associationOverride.Name, returnJoinTable, associationColList.ToArray());
		}
	    }
	    return null;
	}

	/// <summary>
	/// Splits the join columns whose AttributeRef equals this table's Name by their Inverse flag.
	/// For example, column A (Inverse false) and column B (Inverse true), both referencing
	/// "Person_Address", become owning [A] and inverse [B]. Columns with any other AttributeRef are
	/// left out.
	/// </summary>
	private static JoinTableHelper getJoinTable(JoinTable joinTbl, JoinColumn[] joinColArr) {
	    List<JoinColumn> owningJoinColList = new List<JoinColumn>();
	    List<JoinColumn> invJoinColList = new List<JoinColumn>();
	    foreach (JoinColumn joinCol in joinColArr) {
		if (joinTbl.Name.Equals(joinCol.AttributeRef)) {
		    if (joinCol.Inverse) {
			invJoinColList.Add(joinCol);
		    } else {
			owningJoinColList.Add(joinCol);
		    }
		}
	    }
	    return new JoinTableHelper(joinTbl, owningJoinColList.ToArray(), invJoinColList.ToArray());
	}

	/// <summary>
	/// An association override comes first: from the reflected subclass for mapped-superclass
	/// properties, or from the embedding property for properties of an embeddable. Otherwise the
	/// property's own JoinTable is used. The result is null when neither exists.
	/// </summary>
	internal static JoinTableHelper getJoinTable(PropertyHelper propertyInfo, Type owninigEntity, Type inverseEntity) {
	    // AssociationOverride
	    AssociationOverrideHelper assocOverride = null;
	    if (propertyInfo.isOnMappedSuperclass()) {
		assocOverride = getAssociationOverride(propertyInfo.ReflectedType, propertyInfo.Name);
	    } else if (isEmbeddable(propertyInfo.DeclaringType)) {
		string embeddedPath;
		// getEmbeddingProperty fills embeddedPath. For a dictionary-typed property ".value" is
		// added, so an override must be named like "addresses.value" to match.
		PropertyHelper embeddingProperty = propertyInfo.getEmbeddingProperty(out embeddedPath);
		if (isDictionary(propertyInfo.PropertyType)) {
		    embeddedPath += ".value"; // dictionaries can only be associated on the value
		}
		assocOverride = getAssociationOverride(embeddingProperty, embeddedPath);
	    }
	    if (assocOverride != null) {
		// An override that matches but names no JoinTable returns null here; it does not fall
		// through to the property's own JoinTable.
		return assocOverride.joinTable;
	    }
	   
	    // JoinTable
	    JoinTable joinTbl = propertyInfo.getSingleAttribute<JoinTable>();
	    if (joinTbl == null) {
		return null;
	    }
	    if (string.IsNullOrEmpty(joinTbl.Name)) {
		// The default is assigned onto the JoinTable object obtained from the property. For
		// entities Person and Address with no Table attributes, the name becomes "Person_Address".
		joinTbl.Name = getJoinTableName(owninigEntity, inverseEntity);
	    }

	    //  JoinColumns
	    JoinColumn[] joinColArr = propertyInfo.getAttributeArr<JoinColumn>();
	    return getJoinTable(joinTbl, joinColArr);
	}

	internal static JoinColumn[] getJoinColumn(PropertyHelper propertyInfo) {
	    // For a mapped-superclass property, a class-level override on the reflected subclass is
	    // tried first. Without a matching override, the property's own JoinColumns are returned.
	    if (propertyInfo.isOnMappedSuperclass()) { // relationship override
		AssociationOverrideHelper assocOverride = getAssociationOverride(propertyInfo.ReflectedType, propertyInfo.Name);
		if (assocOverride != null) {
		    return assocOverride.joinColumns;
		}
	    }
	    return propertyInfo.getAttributeArr<JoinColumn>();
	}

	/// <summary>
	/// The default table name is the owning entity's table name, "_", then the property name, for
	/// example "Person_Nicknames". getEntityTableName throws when ReflectedType is not an entity.
	/// Only JoinColumns whose AttributeRef equals the table name are attached.
	/// </summary>
	internal static CollectionTableHelper getCollectionTable(PropertyHelper propertyInfo) {
	    CollectionTable collTbl = propertyInfo.getSingleAttribute<CollectionTable>();
	    if (collTbl == null) {
		return null;
	    }
	    if (string.IsNullOrEmpty(collTbl.Name)) {
		collTbl.Name = getEntityTableName(propertyInfo.ReflectedType) + "_" + propertyInfo.Name;
	    }
	    List<JoinColumn> joinColList = new List<JoinColumn>();
	    JoinColumn[] joinColArr = propertyInfo.getAttributeArr<JoinColumn>();
	    foreach (JoinColumn joinCol in joinColArr) {
		if (collTbl.Name.Equals(joinCol.AttributeRef)) {
		    joinColList.Add(joinCol);
		}
	    }
	    return new CollectionTableHelper(collTbl, joinColList.ToArray());
	}

	#endregion

	/// <summary>
	/// A case-insensitive search over all properties, inherited ones included. A property matches
	/// by its own column name. For an embeddable property it also matches by an AttributeOverride
	/// name, or when any nested property of the embeddable matches. In those embeddable cases the
	/// embedding property is returned, not the nested one.
	/// </summary>
	internal static PropertyHelper findPropertyByColumn(Type entity, string columnName) {
	    PropertyHelper[] propArr = getProperties(entity, null, true);
	    columnName = columnName.ToLower();
	    foreach (PropertyHelper propertyInfo in propArr) {
		// col.Name is read with no null check, so findColumn(true) is expected to return a column
		// for every property walked here.
		Column col = propertyInfo.findColumn(true);
		if (col.Name.ToLower().Equals(columnName)) {
		    return propertyInfo;
		}

		if (isEmbeddable(propertyInfo.PropertyType)) {
		    AttributeOverride[] attrOverrideArr = propertyInfo.getAttributeArr<AttributeOverride>();
		    foreach (AttributeOverride attrOverride in attrOverrideArr) {
			if (columnName.Equals(attrOverride.Name.ToLower())) {
			    return propertyInfo;
			}
		    }
		    // The recursion gets the already lower-cased name, so the case-insensitive comparison
		    // holds at every nesting level.
		    if (findPropertyByColumn(propertyInfo.PropertyType, columnName) != null) {
			return propertyInfo;
		    }
		}
	    }
	    return null;
	}

	internal static PropertyHelper[] getProperties(Type entity, PropertyHelper embeddingProperty) {
	    return getProperties(entity, embeddingProperty, false);
	}

	/// <summary>
	/// Wraps public and non-public instance properties, skipping Transient ones. The rules apply in
	/// order. Properties declared on an embeddable carry the embedding property and a path.
	/// Properties declared on the type itself are always kept. Mapped-superclass properties are
	/// kept when inherited properties are requested or the inheritance is direct. Entity base-class
	/// properties are kept only when inherited properties are requested. Properties from any other
	/// base class are dropped.
	/// </summary>
	internal static PropertyHelper[] getProperties(Type entity, PropertyHelper embeddingProperty, bool includeInheritedProperties) {
	    PropertyInfo[] propInfoArr = entity.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	    List<PropertyHelper> returnList = new List<PropertyHelper>();
	    if (propInfoArr.Length > 0) {
		string path = "";
		// For an embeddable inside a dictionary, path is "value" when the embeddable is the
		// relation's target type and "key" otherwise. Override names are matched against this
		// path.
		if (embeddingProperty != null && isDictionary(embeddingProperty.PropertyType)) {
		    Type target = RelationUtils.getRelationTargetEntity(null, embeddingProperty);
		    if (target.Equals(entity)) {
			path = "value"; // dictionaries can only be associated on the value
		    } else {
			path = "key";
		    }
		}
		foreach (PropertyInfo propInfo in propInfoArr) {
		    if (propInfo.GetCustomAttributes(typeof(Transient), false).Length > 0) {
			continue;
		    }

		    // This check comes before the declared-here test, so properties of an embeddable
		    // always get the embedding context, even when declared on the type itself.
		    if (isEmbeddable(propInfo.DeclaringType)) {
			returnList.Add(new PropertyHelper(propInfo, embeddingProperty, path));
			continue;
		    }
		    
		    if (propInfo.DeclaringType.Equals(propInfo.ReflectedType)) {
			// properties directly declared in given type
			returnList.Add(new PropertyHelper(propInfo));
			continue;
		    }

		    // For Cat : Animal : Base, where both bases are mapped superclasses, a property of
		    // Base is kept. If Animal were an entity instead, the walk stops there, and Base's
		    // property is kept only when inherited properties are requested.
		    if (isOnMappedSupperclass(propInfo) && (includeInheritedProperties || isOnMappedSupperclassDirectInheritence(propInfo))) {
			returnList.Add(new PropertyHelper(propInfo, true));
			continue;
		    } 
		    
		    if (includeInheritedProperties && isEntity(propInfo.DeclaringType)) {
			returnList.Add(new PropertyHelper(propInfo));
			continue;
		    } 
		}
		return returnList.ToArray();
	    }
	    return new PropertyHelper[0];
	}

	private static bool isOnMappedSupperclass(PropertyInfo propertyInfo) {
	    Type declaringType = propertyInfo.DeclaringType;
	    return declaringType.GetCustomAttributes(typeof(MappedSuperclass), false).Length > 0;
	}

	/// <summary>
	/// Climbs base types starting above the reflected type. It returns false at the first base that
	/// is not a mapped superclass, and true on reaching the declaring type. For C : B : A with B
	/// and A both mapped superclasses and the property on A, it checks B, then A, and returns true.
	/// </summary>
	private static bool isOnMappedSupperclassDirectInheritence(PropertyInfo propertyInfo) {
	    Type declaringType = propertyInfo.DeclaringType;
	    Type reflectedType = propertyInfo.ReflectedType;

	    Type reflectedBaseType = reflectedType;
	    do {
		reflectedBaseType = reflectedBaseType.BaseType;
		if (reflectedBaseType.GetCustomAttributes(typeof(MappedSuperclass), false).Length == 0) {
		    return false; // doesn't directly inherit from the mappedsupperclass in which the property is declared
		}
	    } while (!declaringType.Equals(reflectedBaseType));
	    return true;
	}

	/// <summary>
	/// Null gives "", which getJoinTableName relies on. A Table attribute's Name is returned as is;
	/// without one, the CLR class name is returned. Non-entities throw.
	/// </summary>
	internal static string getEntityTableName(Type entity) {
	    if (entity == null) {
		return "";
	    }
	    if (!isEntity(entity)) {
		throw new System.InvalidOperationException("This function should only be called with Entities and <" + entity.Name + "> is not.");
	    }
	    Object[] arr = entity.GetCustomAttributes(typeof(Table), false);
	    if (arr != null && arr.Length > 0) {
		return ((Table)arr[0]).Name;
	    }
	    return entity.Name;
	}

	/// <summary>
	/// Joins the two table names with "_". It returns "" when either entity is null rather than
	/// building a partial name.
	/// </summary>
	internal static string getJoinTableName(Type entity1, Type entity2) {
	    if (entity1 == null || entity2 == null) {
		return "";
	    }
	    return getEntityTableName(entity1) + "_" + getEntityTableName(entity2);
	}

	/// <summary>
	/// An Inheritance attribute on the entity decides. Without one, a root entity (no base, or a
	/// base not marked Entity) defaults to SingleTable. Otherwise the method recurses to the base,
	/// so subclasses take their root's strategy. For SingleTable a missing DiscriminatorColumn is
	/// replaced by a new default instance, so the out value is non-null then; for other strategies
	/// it stays null.
	/// </summary>
	internal static InheritanceType getInheritenceType(Type entity, out DiscriminatorColumn discriminatorCol) {
	    discriminatorCol = null;
	    InheritanceType? type = null;
	    Object[] inhArr = entity.GetCustomAttributes(typeof(Inheritance), false);
	    if (inhArr.Length > 0) {
		type = ((Inheritance) inhArr[0]).Strategy;
	    } else if (entity.BaseType == null || entity.BaseType.GetCustomAttributes(typeof(Entity), false).Length == 0) {
		type = InheritanceType.SingleTable;
	    }
	    
	    if (type.HasValue && type.Value == InheritanceType.SingleTable) {
		Object[] discArr = entity.GetCustomAttributes(typeof(DiscriminatorColumn), false);
		if (discArr.Length > 0) {
		    discriminatorCol = (DiscriminatorColumn) discArr[0];
		} else {
		    discriminatorCol = new DiscriminatorColumn();
		}
            }
	    if (type.HasValue) {
		return type.Value;
	    }
	    // The recursive call overwrites the out parameter with the base entity's discriminator,
	    // replacing the null assigned at the start.
	    return getInheritenceType(entity.BaseType, out discriminatorCol);
	}

	/// <summary>
	/// Returns only direct subclasses, and only those in the base type's own assembly.
	/// Grandchildren and types from other assemblies are not returned.
	/// </summary>
	internal static IEnumerable<Type> FindSubClassesOf(Type baseType) {
	    return baseType.Assembly.GetTypes().Where(t => baseType.Equals(t.BaseType));
	}

	/// <summary>
	/// Matches by name substring on the type itself or any of its interfaces. Dictionary&lt;K,V&gt;
	/// matches through IDictionary`2 and Hashtable through IDictionary.
	/// </summary>
	internal static bool isDictionary(Type type) {
	    if (type.FullName.Contains("System.Collections.IDictionary") || 
		type.FullName.Contains("System.Collections.Generic.IDictionary"))
		{
		return true;
	    }
	    foreach (Type intType in type.GetInterfaces()) {
		if (intType.FullName.Contains("System.Collections.IDictionary") || 
		    intType.FullName.Contains("System.Collections.Generic.IDictionary"))
		{
		    return true;
		}
	    }
	    return false;
	}

	/// <summary>
	/// An explicit DiscriminatorValue wins. Class type uses the hash of the entity's GUID, the same in
	/// every run. Char uses a Random seeded from that hash, so the byte value depends on the entity.
	/// Anything else falls back to the class name.
	/// </summary>
	internal static string getDiscriminatorValue(Type entity, DiscriminatorColumn discriminatorCol) {
	    Object[] arr = entity.GetCustomAttributes(typeof(DiscriminatorValue), false);
	    if (arr.Length > 0) {
		return ((DiscriminatorValue)arr[0]).Value;
	    }
	    if (discriminatorCol != null) {
		if (discriminatorCol.DiscriminatorType == DiscriminatorType.Class) {
		    return entity.GUID.GetHashCode().ToString();
		}
		if (discriminatorCol.DiscriminatorType == DiscriminatorType.Char) {
		    Byte[] buffer = new Byte[1];
		    new Random(entity.GUID.GetHashCode()).NextBytes(buffer);
		    // Appending to "" gives the byte as decimal digits, so a Char discriminator is a
		    // number string from "0" to "255", not a single character.
		    return buffer[0] + "";
		}
	    }
	    return entity.Name;
	}

	/// <summary>
	/// Builds a map from column name to comma-joined unique-key names, using only constraints whose
	/// TableRef equals tableName (case-sensitive). An unnamed constraint on table Person gets a
	/// name like "Personuq3" from the shared counter. A column used by constraints uqA and uqB maps
	/// to "uqA,uqB". Input that is neither a Type nor a PropertyHelper gives null.
	/// </summary>
	internal static Dictionary<string, string> getUniqueConstraints(Object entityOrProp, string tableName) {
	    if (string.IsNullOrEmpty(tableName)) { // we're dealing with joined subclasses. constraints will be reported only on the table in which properties are defined. no need to clutter model 
		return null;
	    }
	    UniqueConstraint[] ucArr = null;
	    if (entityOrProp is Type) {
		ucArr = (UniqueConstraint[]) ((Type) entityOrProp).GetCustomAttributes(typeof(UniqueConstraint), false);
	    } else if (entityOrProp is PropertyHelper) {
		ucArr = ((PropertyHelper) entityOrProp).getAttributeArr<UniqueConstraint>();
	    }
	    if (ucArr != null) {
		Dictionary<string, string> returnDic = new Dictionary<string, string>();
		foreach (UniqueConstraint uc in ucArr) {
		    if (tableName.Equals(uc.TableRef)) {
			string ucKeyName = (string.IsNullOrEmpty(uc.Name)) ? (tableName + "uq" + getNextIndexCounter()) : uc.Name;
			foreach (string uniqueConstraintColumn in uc.ColumnNames) {
			    string currUCKey = null;
			    if (returnDic.TryGetValue(uniqueConstraintColumn, out currUCKey)) {
				currUCKey += "," + ucKeyName;
			    } else {
				currUCKey = ucKeyName;
			    }
			    returnDic[uniqueConstraintColumn] = currUCKey;
			}
		    }
		}
		return returnDic;
	    }
	    return null;
	}

	/// <summary>
	/// Walks hbm items depth-first and looks up each HbmColumn by its exact name in the map. Found
	/// keys are added to the column's uniquekey, and any existing value is kept, followed by a
	/// comma. Null items and unlisted types are skipped. Collection elements that hold a single
	/// child are visited by wrapping that child in a one-element array.
	/// </summary>
	internal static void applyUniqueConstraints(Dictionary<string, string> uniqueConstraintMap, Object[] itemsArr) {
	    if (uniqueConstraintMap == null || uniqueConstraintMap.Count == 0 || itemsArr == null || itemsArr.Length == 0) {
		return;
	    }
	    foreach (Object item in itemsArr) {
		if (item is HbmColumn) {
		    HbmColumn col = (HbmColumn)item;
		    string uqCons;
		    if (uniqueConstraintMap.TryGetValue(col.name, out uqCons)) {
			col.uniquekey = (string.IsNullOrEmpty(col.uniquekey)) ? uqCons : (col.uniquekey + "," + uqCons);
		    }
		} else if (item is HbmProperty) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmProperty) item).Items);
		} else if (item is HbmManyToOne) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmManyToOne) item).Items);
		} else if (item is HbmAny) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmAny) item).column);
		} else if (item is HbmElement) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmElement) item).Items);
		} else if (item is HbmKey) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmKey) item).column);
		} else if (item is HbmMapKey) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmMapKey) item).Items);
		} else if (item is HbmMapKeyManyToMany) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmMapKeyManyToMany) item).Items);
		} else if (item is HbmKeyManyToOne) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmKeyManyToOne) item).column);
		} else if (item is HbmKeyProperty) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmKeyProperty) item).column);
		} else if (item is HbmComponent) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmComponent) item).Items);
		} else if (item is HbmCompositeElement) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmCompositeElement) item).Items);
		} else if (item is HbmCompositeId) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmCompositeId) item).Items);
		} else if (item is HbmNestedCompositeElement) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmNestedCompositeElement) item).Items);
		// defined collection types: http://nhibernate.info/doc/nh/en/index.html#mapping-declaration-array
		} else if (item is HbmArray) {
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmArray) item).Item1 });
		} else if (item is HbmBag) {
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmBag) item).Item });
		} else if (item is HbmDynamicComponent) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmDynamicComponent) item).Items);
		} else if (item is HbmIdbag) {
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmIdbag) item).Item });
		} else if (item is HbmList) {
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmList) item).Item1 });
		} else if (item is HbmSet) {
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmSet) item).Item });
		} else if (item is HbmPrimitiveArray) {
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmPrimitiveArray) item).element });
		} else if (item is HbmMap) {
		    // A map has two child items, and both are visited so that columns under either one can
		    // get unique keys.
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmMap) item).Item });
		    applyUniqueConstraints(uniqueConstraintMap, new object[] { ((HbmMap) item).Item1 });
		} else if (item is HbmCompositeMapKey) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmCompositeMapKey) item).Items);
		} else if (item is HbmSubclass) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmSubclass) item).Items);
		    // A subclass's own items are visited, then its join elements, which hold further
		    // columns.
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmSubclass) item).join);
		} else if (item is HbmJoin) {
		    applyUniqueConstraints(uniqueConstraintMap, ((HbmJoin) item).Items);
		} // It isn't possible to specify unique constraints on: <union-subclass>
	    }
	}

	

	/// <summary>
	/// Returns null when there are no join columns, or only one unnamed one, so default column
	/// naming applies. Only the first ReferencedColumnName sets propertyRef, and only if it was
	/// empty on entry. After that propertyRef is non-empty, so later referenced names are ignored.
	/// </summary>
	internal static HbmColumn[] getJoinColumns(JoinColumn[] joinColumns, Type targetType, ref string propertyRef) {
	    if (joinColumns == null || joinColumns.Length == 0 || (joinColumns.Length == 1 && string.IsNullOrEmpty(joinColumns[0].Name))) {
		return null;
	    }

	    HbmColumn[] columns = new HbmColumn[joinColumns.Length];

	    for (int i = 0; i < joinColumns.Length; i++ ) {
		JoinColumn joinCol = joinColumns[i];
		columns[i] = new HbmColumn(joinCol);
		if (!string.IsNullOrEmpty(joinCol.ReferencedColumnName) &&
		    string.IsNullOrEmpty(propertyRef))
		{
		    handlePropertyRef(joinCol.ReferencedColumnName, targetType, ref propertyRef);
		}
	    }
	    return columns;
	}

	/// <summary>
	/// Maps a referenced column to the target property that holds it, through findPropertyByColumn.
	/// For a column inside an embeddable, the embedding property's name is returned. An unknown
	/// column throws PersistenceException.
	/// </summary>
	internal static void handlePropertyRef(string ReferencedColumnName, Type targetType, ref string propertyRef) {
	    if (string.IsNullOrEmpty(ReferencedColumnName)) {
		return;
	    }
	    PropertyHelper propInfo = findPropertyByColumn(targetType, ReferencedColumnName);
	    if (propInfo == null) {
		throw new PersistenceException(
		    "ReferencedColumnName attribute <" + ReferencedColumnName +
		    "> was not found in class <" + targetType.Name + ">.");
	    }
	    propertyRef = propInfo.Name;
	}

	/// <summary>
	/// The key type is resolved in this order. First MapKeyClass.Value. Then a MapKey naming a
	/// property path on the value class, which also reports that name. Then, for an entity value,
	/// its PK type and PK property. Then the property's first generic argument. Otherwise it
	/// throws. outMapKeyName stays null except in the MapKey case and the single-property PK case.
	/// </summary>
	internal static Type findMapKeyClass(PropertyHelper propertyInfo, Type mapValueClass, out string outMapKeyName) {
	    string mapKeyName = null;
	    bool genericsMapping = false;
	    Type mapKeyClass;
	    MapKeyClass mapKeyClassAttr = propertyInfo.getSingleAttribute<MapKeyClass>();
	    if (mapKeyClassAttr != null) {
		mapKeyClass = mapKeyClassAttr.Value;
		if (mapKeyClass == null) {
		    throw new PersistenceException("The required attribute 'Value' on 'MapKeyClass' is empty");
		}
	    } else {
		MapKey mapKeyAttr = propertyInfo.getSingleAttribute<MapKey>();
		if (mapKeyAttr != null && !string.IsNullOrEmpty(mapKeyAttr.Name)) {
		    mapKeyName = mapKeyAttr.Name;
		    mapKeyClass = findPropertyType(mapKeyName, mapValueClass); // find mapKeyClass in mapValueClass (target entity)
		} else if (isEntity(mapValueClass)) {
		    mapKeyClass = getPKType(mapValueClass, out mapKeyName);	// default to PK
		    if (mapKeyClass == null) {
			throw new PersistenceException("PK not found on " + mapValueClass.FullName + ". A map key can't be defined as default if a PK doesn't exist on the target type.");
		    }
		} else if (propertyInfo.PropertyType.IsGenericType) { // no any explicit annotations. but if we're dealing with generics is what we can do
		    genericsMapping = true;
		    mapKeyClass = propertyInfo.PropertyType.GetGenericArguments()[0];
		} else {
		    throw new PersistenceException("Map key not found for <" + propertyInfo.Name + ">.");
		}
	    }

	    // Except in the generic fallback, a generic dictionary's declared key type must equal the
	    // resolved type. For example, IDictionary<string, Order> with MapKey("Id") where Order.Id
	    // is an int throws here.
	    if (!genericsMapping && propertyInfo.PropertyType.IsGenericType) {
		Type genericsMapKeyClass = propertyInfo.PropertyType.GetGenericArguments()[0];
		if (!genericsMapKeyClass.Equals(mapKeyClass)) {
		    throw new PersistenceException("Problem with Dictionary: key type in generics <" + genericsMapKeyClass.Name + "> is different from key type as decalred by NPA annotations <" + mapKeyClass + ">.");
		}
	    }

	    outMapKeyName = mapKeyName;
	    return mapKeyClass;
	}
	
	#region Single Column

	/// <summary>
	/// Uses GetProperty, so only a public property with this exact, undotted name is found. A miss
	/// throws ArgumentException rather than returning null.
	/// </summary>
	internal static Column findSingleColumn(string propertyName, Type type) {
	    PropertyInfo prop = type.GetProperty(propertyName);
	    if (prop == null) {
		throw new System.ArgumentException("Could not map property: " + propertyName + ". Are you missing a relationship annotation?");
	    }
	    return new PropertyHelper(prop).findColumn(true);
	}

	#endregion

    }

}
