using System;
using System.Globalization;
using System.Configuration;

namespace Welrero.CommunicationCentre.Foundation.Configuration
{
	/// <summary>
	/// Represents a persistence provider.
	/// </summary>
	public class PersistenceProviderSettings : ConfigurationElement
	{
		#region Fields

		private static ConfigurationProperty _providerNameProperty;
		private static ConfigurationProperty _descriptionProperty;
		private static ConfigurationProperty _typeProperty;
		private static ConfigurationPropertyCollection _properties;

		#endregion

		#region Constructors

		static PersistenceProviderSettings()
		{
			_providerNameProperty = new ConfigurationProperty("providerName", typeof(string), null, null, new StringValidator(1), ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey);
			_descriptionProperty = new ConfigurationProperty("description", typeof(string), null, null, new StringValidator(1), ConfigurationPropertyOptions.IsRequired);
			_typeProperty = new ConfigurationProperty("type", typeof(string), null, null, new StringValidator(1), ConfigurationPropertyOptions.IsRequired);

			_properties = new ConfigurationPropertyCollection();
			_properties.Add(_providerNameProperty);
			_properties.Add(_descriptionProperty);
			_properties.Add(_typeProperty);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistenceProviderSettings"/> class.
		/// </summary>
		public PersistenceProviderSettings()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistenceProviderSettings"/> class.
		/// </summary>
		/// <param name="providerName">The name.</param>
		/// <param name="description">The description.</param>
		/// <param name="type">The type.</param>
		public PersistenceProviderSettings(string providerName, string description, string type)
			: this()
		{
			this[_providerNameProperty] = providerName;
			this[_descriptionProperty] = description;
			this[_typeProperty] = type;
		}

		#endregion

		internal string Key
		{
			get { return this.ProviderName; }
		}

		#region Properties

		/// <summary>
		/// Gets or sets the name that identifies a persistence provider.
		/// </summary>
		/// <value>The name of the provider.</value>
		[ConfigurationProperty("providerName", Options = (ConfigurationPropertyOptions.IsRequired | ConfigurationPropertyOptions.IsKey), DefaultValue = "")]
		public string ProviderName
		{
			get { return (string)this[_providerNameProperty]; }
			set { this[_providerNameProperty] = value; }
		}

		/// <summary>
		/// Gets or sets a description of the persistence provider.
		/// </summary>
		/// <value>The description.</value>
		[ConfigurationProperty("description", Options = (ConfigurationPropertyOptions.IsRequired), DefaultValue = "")]
		public string Description
		{
			get { return (string)this[_descriptionProperty]; }
			set { this[_descriptionProperty] = value; }
		}

		/// <summary>
		/// Gets or set the type of the persistence provider.
		/// </summary>
		/// <value>The type.</value>
		[ConfigurationProperty("type", Options = (ConfigurationPropertyOptions.IsRequired), DefaultValue = "")]
		public string Type
		{
			get { return (string)this[_typeProperty]; }
			set { this[_typeProperty] = value; }
		}

		protected override ConfigurationPropertyCollection Properties
		{
			get { return _properties; }
		}
		
		#endregion

		#region Methods

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}({1}): {2}", this[_providerNameProperty], this[_typeProperty], this[_descriptionProperty]);
		}

		#endregion
	}
}
