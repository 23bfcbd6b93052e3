using System.Linq;
using System.Reflection;
using NHibernate.Cfg;
using NHibernate.Event;
using NHibernate.Mapping;
using NPersistence.NHibernate.Event;

namespace NPersistence.NHibernate.annotationSupport
{
	/// <summary>
	/// Singleton that holds the NHibernate configuration the annotations are mapped into.
	/// </summary>
	public class AnnotaionConfig
	{
		private static AnnotaionConfig INSTANCE = null;

		private Configuration configuration;

		private AnnotaionConfig() {
		}

		/// <summary>
		/// Keeps the given configuration, registers the callbacks of the classes mapped in it and
		/// appends the callback handlers to its listeners; null returns the instance with the
		/// configuration it holds.
		/// </summary>
		public static AnnotaionConfig getInstance(Configuration configuration) {
			if (INSTANCE == null) {
				lock(typeof(AnnotaionConfig)) {
					if (INSTANCE == null) {
						INSTANCE = new AnnotaionConfig();
					}
				}
			}
			if (configuration != null) {
				INSTANCE.configuration = configuration;
				registerCallbacks(configuration);
				appendListeners(configuration.EventListeners);
			}
			return INSTANCE;
		}

		/// <summary>
		/// Registers each callback method declared on a mapped class, and each mapped class with its
		/// mapped superclass; attributes that are no callbacks are ignored by registerCallback.
		/// </summary>
		private static void registerCallbacks(Configuration configuration) {
			BindingFlags declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (PersistentClass persistentClass in configuration.ClassMappings) {
				System.Type entity = persistentClass.MappedClass;
				foreach (MethodInfo method in entity.GetMethods(declared)) {
					foreach (object attribute in method.GetCustomAttributes(false)) {
						CallbackHandler.registerCallback(attribute.GetType(), entity, null, method);
					}
				}
				if (persistentClass.Superclass != null) {
					CallbackHandler.registerHierarchyCallback(entity, persistentClass.Superclass.MappedClass);
				}
			}
		}

		/// <summary>
		/// Appends the callback handlers beside the listeners the configuration already has.
		/// </summary>
		private static void appendListeners(EventListeners listeners) {
			listeners.PreInsertEventListeners = append(listeners.PreInsertEventListeners, PrePersistCallbackHandler.getInstance());
			listeners.PostInsertEventListeners = append(listeners.PostInsertEventListeners, PostPersistCallbackHandler.getInstance());
			listeners.PostLoadEventListeners = append(listeners.PostLoadEventListeners, PostLoadCallbackHandler.getInstance());
			listeners.PreUpdateEventListeners = append(listeners.PreUpdateEventListeners, PreUpdateCallbackHandler.getInstance());
			listeners.PostUpdateEventListeners = append(listeners.PostUpdateEventListeners, PostUpdateCallbackHandler.getInstance());
			listeners.PreDeleteEventListeners = append(listeners.PreDeleteEventListeners, PreRemoveCallbackHandler.getInstance());
			listeners.PostDeleteEventListeners = append(listeners.PostDeleteEventListeners, PostRemoveCallbackHandler.getInstance());
		}

		private static T[] append<T>(T[] listeners, T listener) {
			return listeners.Append(listener).ToArray();
		}

		/// <summary>
		/// The dialect that the held configuration names.
		/// </summary>
		public global::NHibernate.Dialect.Dialect getDialect() {
			return global::NHibernate.Dialect.Dialect.GetDialect(configuration.Properties);
		}
	}
}
