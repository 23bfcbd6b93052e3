using NHibernate.Cfg;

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
		/// Keeps the given configuration; null returns the instance with the configuration it holds.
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
			}
			return INSTANCE;
		}

		/// <summary>
		/// The dialect that the held configuration names.
		/// </summary>
		public global::NHibernate.Dialect.Dialect getDialect() {
			return global::NHibernate.Dialect.Dialect.GetDialect(configuration.Properties);
		}
	}
}
