using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Welrero.CommunicationCentre.Foundation.Configuration
{
	/// <summary>
	/// Represents a section of the configuration (XML) file that identifies the providers, used by the Persistence Framework,
	/// that are configured for the host application.
	/// </summary>
	public class PersistenceSection : ConfigurationSection
	{
		#region Fields

		private static ConfigurationProperty _persistenceProviders;
		private static ConfigurationPropertyCollection _properties;
		#endregion

		#region Constructors

		static PersistenceSection()
		{
			_persistenceProviders = new ConfigurationProperty("providers", typeof(PersistenceProvidersSection), new PersistenceProvidersSection());
			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_persistenceProviders);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistenceSection"/> class.
		/// </summary>
		public PersistenceSection()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a collection of the "known" persistence providers.
		/// </summary>
		/// <value>The persistence providers.</value>
		[ConfigurationProperty("providers")]
		public PersistenceProvidersSection PersistenceProviders
		{
			get { return (PersistenceProvidersSection)this[_persistenceProviders]; }
			set { this[_persistenceProviders] = value; }
		}

		
		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}
		#endregion
	}
}
