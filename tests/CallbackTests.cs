using System;
using NPersistence.Exceptions;
using NPersistence.Ext.Callback;
using NPersistence.NHibernate.Event;
using Xunit;

namespace NPersistence.NHibernate.Tests
{
	public class CallbackTests
	{
		public class Rules
		{
			public void noParameter() { }
			public void twoParameters(Rules a, Rules b) { }
		}

		static void register(Type attributeType, object listener, string method) {
			CallbackHandler.registerCallback(attributeType, typeof(Rules), listener, typeof(Rules).GetMethod(method));
		}

		[Fact]
		public void externalCallbackMessagesStateTheParameterRule() {
			Assert.Contains("exactly one parameter", Assert.Throws<PersistenceException>(() => register(typeof(PostLoad), new Rules(), "noParameter")).Message);
			Assert.Contains("exactly one parameter", Assert.Throws<PersistenceException>(() => register(typeof(PostLoad), new Rules(), "twoParameters")).Message);
		}
	}
}
