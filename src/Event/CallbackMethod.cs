using System.Reflection;

namespace NPersistence.NHibernate.Event
{
	/// <summary>
	/// A registered callback: internal ones run on the entity itself, external ones on their
	/// callback object with the entity as argument.
	/// </summary>
	class CallbackMethod
	{
		private object callbackObject;

		private MethodInfo method;

		internal CallbackMethod(object callbackObject, MethodInfo method) {
			this.callbackObject = callbackObject;
			this.method = method;
		}

		public string Name {
			get { return method.Name; }
		}

		public bool isInternal() {
			return callbackObject == null;
		}

		public void invokeCallback(object entity) {
			if (isInternal())
				method.Invoke(entity, null);
			else
				method.Invoke(callbackObject, new object[] { entity });
		}
	}
}
