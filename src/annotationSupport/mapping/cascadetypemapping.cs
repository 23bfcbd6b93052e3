using System.Text;
using NPersistence.NHibernate.annotationSupport.mapping;

namespace NPersistence.NHibernate.annotationSupport.mapping {
    /// <summary>
    /// Maps annotation cascade types to NHibernate cascade strings.
    /// </summary>
    class CascadeTypeMapping {

	/// <summary>
	/// Parameter can be 
	/// <list type="bullet">
	///  <item>
	///   <see cref="OneToOne"/>
	///  </item>
	///  <item>
	///   <see cref="OneToMany"/>
	///  </item>
	///  <item>
	///   <see cref="ManyToOne"/>
	///  </item>
	///  <item>
	///   <see cref="ManyToMany"/>
	///  </item>
	///  <item>
	///   <see cref="ElementCollection"/>
	///  </item>
	/// </list>
	/// </summary>
	public static string mapCascadeType(CascadeType[] cascadeTypeArr, object relationship) {
	    StringBuilder cascadeBuilder = new StringBuilder();
	    bool hasPrevious = false;
	    // delete-orphan comes first, and only for OneToMany with OrphanRemoval set.
	    if (relationship is OneToMany && ((OneToMany) relationship).OrphanRemoval) {
		cascadeBuilder.Append("delete-orphan");
		hasPrevious = true;
	    }

	    if (cascadeTypeArr != null) {
		foreach (CascadeType cascadeType in cascadeTypeArr) {
		    if (hasPrevious) {
			cascadeBuilder.Append(",");
		    }
		    if (cascadeType == CascadeType.All) {
			cascadeBuilder.Append("all");
		    } else if (cascadeType == CascadeType.Persist) { 
			cascadeBuilder.Append("persist");
		    } else if (cascadeType == CascadeType.Merge) {
			cascadeBuilder.Append("merge");
		    } else if (cascadeType == CascadeType.Remove) {
			cascadeBuilder.Append("delete");
		    } else if (cascadeType == CascadeType.Refresh) {
			cascadeBuilder.Append("refresh");
		    } else if (cascadeType == CascadeType.Detach) {
			// NHibernate names detach "evict".
			cascadeBuilder.Append("evict");
		    }
		    // Every entry after the first is preceded by a comma.
		    hasPrevious = true;
		}
	    }
	    string cascadeTypes = cascadeBuilder.ToString();
	    // Returns null rather than "" so no cascade setting is emitted.
	    if (cascadeTypes.Length == 0) { // no need to define cascade if there are no value to give it...
		return null;
	    }
	    return cascadeTypes;	
	}
    }
}
