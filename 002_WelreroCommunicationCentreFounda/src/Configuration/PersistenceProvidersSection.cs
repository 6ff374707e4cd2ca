using System.Configuration;

namespace Welrero.CommunicationCentre.Foundation.Configuration
{
	/// <summary>
	/// Represents a section of the configuration file that identifies the providers used by this framework.
	/// </summary>
	public class PersistenceProvidersSection : ConfigurationElement
	{
		#region Fields

		private static ConfigurationProperty _persistenceProviders;
		private static ConfigurationPropertyCollection _properties;

		#endregion

		#region Constructors

		static PersistenceProvidersSection()
		{
			_persistenceProviders = new ConfigurationProperty(null, typeof(PersistenceProviderCollection), new PersistenceProviderCollection(), ConfigurationPropertyOptions.IsDefaultCollection);
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_persistenceProviders);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a collection of the known persistence providers.
		/// </summary>
		/// <value>The persistence providers.</value>
		[ConfigurationProperty(null, IsDefaultCollection = true)]
		public PersistenceProviderCollection PersistenceProviders
		{
			get { return (PersistenceProviderCollection)base[_persistenceProviders]; }
		}
		
		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}

		#endregion
	}
}
