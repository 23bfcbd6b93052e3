using System.Reflection;

namespace NPersistence.NHibernate.Event
{
	using Type = System.Type;
	using List = System.Collections.Generic.List<CallbackMethod>;
	using Dictionary = System.Collections.Generic.Dictionary<System.Type, CallbackMethod>;
    using NPersistence.NHibernate.annotationSupport;
    using NPersistence.Ext.Callback;
    using NPersistence.Ext;
    using NPersistence.Exceptions;

	/// <summary>
	/// Holds one event's callbacks per entity type and runs them, together with those of the
	/// entity's registered base classes.
	/// </summary>
	abstract class CallbackHandler
	{
		/// <summary>
		/// CallbackHandler to be retrieved by their type
		/// </summary>
		private static System.Collections.Generic.Dictionary<Type, CallbackHandler> internalCallbackHandlerRegistry = null;
        /// <summary>
        /// Hierarchy registry of persistent entities
        /// </summary>
        private static System.Collections.Generic.Dictionary<Type, Type> classHierarchyRegistry = new System.Collections.Generic.Dictionary<Type, Type>();
		/// <summary>
		/// Callback methods of a registered class.
		/// </summary>
        protected System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<CallbackMethod>> callbackRegistry = new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<CallbackMethod>>();
		/// <summary>
		/// Indicates whether any registration has been performed.
		/// </summary>
        private bool registrationPerformed = false;

        /// <summary>
        /// Called during mapping generation to register apropriate callback methods
        /// </summary>
        /// <param name="attributeType">For example PrePersist</param>
        /// <param name="entityType">Declaring type of mapping</param>
        /// <param name="callbackObject">Used to register external callback methods during mapping generation. Can be null</param>
        /// <param name="method"> Callback method</param>
		internal static void registerCallback(Type attributeType, Type entityType, System.Object callbackObject, MethodInfo method) {
			// The handler registry is built lazily on the first registration.
			if (internalCallbackHandlerRegistry == null)
				initCallbackHandlerRegistry();
			CallbackHandler handler;
			internalCallbackHandlerRegistry.TryGetValue(attributeType, out handler);
			// Attribute types that have no handler are ignored without error.
			if (handler != null) {
				if (callbackObject != null)
					handler.registerExternalCallbackMethod(entityType, callbackObject, method);
				else
					handler.registerInternalCallbackMethod(entityType, method);
			}
		}
        /// <summary>
        /// Called during mapping generation to register hierarchy mappings
        /// </summary>
        /// <param name="entity">Subclass</param>
        /// <param name="baseType">Parentclass</param>
		internal static void registerHierarchyCallback(Type entity, Type baseType) {
			// A later registration for the same subclass replaces the earlier parent.
			classHierarchyRegistry[entity] = baseType;
		}

        /// <summary>
        /// Called from NHibernate listener classes to invoke callbacks for entity.
        /// Callbacks registered for the base classes of the entity are invoked as well.
        /// </summary>
		protected void invokeCallback(System.Object entity) {
			Type entityClass = entity.GetType();
			// Walks from the runtime type up through the registered base types, so subclass
			// callbacks run before base-class callbacks; the walk stops at the first type with no
			// registered parent.
			do {
				List callbackMethods;
				if (callbackRegistry.TryGetValue(entityClass, out callbackMethods)) {
					foreach (CallbackMethod callbackMethod in callbackMethods) {
						callbackMethod.invokeCallback(entity);
					}
				}
			} while (classHierarchyRegistry.TryGetValue(entityClass, out entityClass));
		}

        /// <summary>
        /// Indicates whether any registration has been performed.
        /// </summary>
		public bool hasRegistrations() {
			// True once any callback, internal or external, has been added to this handler.
			return registrationPerformed;
		}

        /// <summary>
        /// Registers a internal callback method of an entity
        /// </summary>
		private void registerInternalCallbackMethod(Type entityType, System.Reflection.MethodInfo method) {
			if (!method.ReturnType.Equals(typeof(void))) {
				throw new PersistenceException("The callback method " + method.Name + " should be void.");
			}
			System.Reflection.ParameterInfo[] parameterInfos = method.GetParameters();
			if (parameterInfos != null && parameterInfos.Length > 0) {
				throw new PersistenceException("The callback method " + method.Name + " should not take any parameters.");
			}
			if (method.IsStatic) {
				throw new PersistenceException("The callback method " + method.Name + " should not be static.");
			}
			List callbackMethods;
			// Only one internal callback per entity type and event is allowed; external callbacks
			// already in the list do not count against it.
			if (callbackRegistry.TryGetValue(entityType, out callbackMethods)) {
				foreach (CallbackMethod callbackMethod in callbackMethods) {
					if (callbackMethod.isInternal()) {
						throw new PersistenceException("The Entity " + entityType.Name + " cannot have more than than " +
							"one callback method for the same event. Remove one of <" + method.Name + "> or <" + callbackMethod.Name + ">");
					}
				}
			} else {
				callbackMethods = new List();
				callbackRegistry[entityType] = callbackMethods;
			}
			// Internal callbacks carry no target object and are invoked on the entity itself.
			callbackMethods.Add(new CallbackMethod(null, method));
			registrationPerformed = true;
		}
        /// <summary>
        /// Registers a external callback method of an entity
        /// </summary>
		private void registerExternalCallbackMethod(Type entityType, System.Object callbackObject, System.Reflection.MethodInfo method) {
			if (!method.ReturnType.Equals(typeof(void))) {
				throw new PersistenceException("The callback method " + method.Name + " should be void.");
			}
			System.Reflection.ParameterInfo[] parameterInfos = method.GetParameters();
			if (parameterInfos == null || parameterInfos.Length != 1) {
				// External callback methods must take exactly one parameter, which receives the
				// entity being processed.
				throw new PersistenceException("The callback method " + method.Name + " should take exactly one parameter, the entity.");
			}
			// The parameter type may be the entity type or any base type or interface of it, so
			// one listener method can serve a whole hierarchy.
			if (!parameterInfos[0].ParameterType.IsAssignableFrom(entityType)) {
				throw new PersistenceException("The callback method " + method.Name +
					" should take as parameter the entity type or a type of it's inheritence hierarchy. Instead, it takes <" + parameterInfos[0].Name + ">.");
			}
			if (method.IsStatic) {
				throw new PersistenceException("The callback method " + method.Name + " should not be static.");
			}
			List callbackMethods;
			// Any number of external callbacks may be registered for the same entity type and
			// event.
			if (!callbackRegistry.TryGetValue(entityType, out callbackMethods)) {
				callbackMethods = new List();
				callbackRegistry[entityType] = callbackMethods;
			}
			callbackMethods.Add(new CallbackMethod(callbackObject, method));
			registrationPerformed = true;
		}
		private static void initCallbackHandlerRegistry() {
			internalCallbackHandlerRegistry = new System.Collections.Generic.Dictionary<Type, CallbackHandler>();
			internalCallbackHandlerRegistry[typeof(PrePersist)] = PrePersistCallbackHandler.getInstance();
			internalCallbackHandlerRegistry[typeof(PostPersist)] = PostPersistCallbackHandler.getInstance();
			internalCallbackHandlerRegistry[typeof(PostLoad)] = PostLoadCallbackHandler.getInstance();
			internalCallbackHandlerRegistry[typeof(PreUpdate)] = PreUpdateCallbackHandler.getInstance();
			internalCallbackHandlerRegistry[typeof(PostUpdate)] = PostUpdateCallbackHandler.getInstance();
			internalCallbackHandlerRegistry[typeof(PreRemove)] = PreRemoveCallbackHandler.getInstance();
			internalCallbackHandlerRegistry[typeof(PostRemove)] = PostRemoveCallbackHandler.getInstance();
		}
	}
}
