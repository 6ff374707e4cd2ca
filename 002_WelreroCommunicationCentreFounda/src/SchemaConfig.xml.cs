using System;
using System.Configuration;
using System.Deployment.Application;
using System.Security.Cryptography;
using System.Web;
using System.Web.Hosting;
using System.Xml.XPath;

namespace Welrero.CommunicationCentre.Foundation
{
	public partial class Settings
	{
		/// <summary>
		/// Gets or sets a value indicating whether [throw ambiguous match exception].
		/// </summary>
		/// <value><c>true</c> if [throw ambiguous match exception]; otherwise, <c>false</c>.</value>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		[global::System.Configuration.SettingsSerializeAsAttribute(global::System.Configuration.SettingsSerializeAs.String)]
		public bool ThrowAmbiguousMatchException
		{
			get
			{
				return ((bool)(this["ThrowAmbiguousMatchException"]));
			}
			set
			{
				this["ThrowAmbiguousMatchException"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the path to the xml/xsd files that hold the xml schema information.
		/// </summary>
		/// <remarks>
		/// <para>This can be:</para>
		/// <list type="bullet">
		/// <item><description>Absolute or relative to the directory where the application lives.</description></item>
		/// <item><description>Absolute or relative to the root of the web application</description></item>
		/// </list>
		/// </remarks>
		/// <value>The XMLS property schemas path.</value>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Resources\\XmlPropertySchemas")]
		public string XmlPropertySchemasPath
		{
			get
			{
				return ((string)(this["XmlPropertySchemasPath"]));
			}
			set
			{
				this["XmlPropertySchemasPath"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the path of the XmlSchemaMapping.xml file that holds the mapping between types, their annotated properties and the xsd(s) they use.
		/// </summary>
		/// <remarks>
		/// <para>This can be:</para>
		/// <list type="bullet">
		/// <item><description>Absolute or relative to the directory where the application lives.</description></item>
		/// <item><description>Absolute or relative to the root of the web application</description></item>
		/// </list>
		/// </remarks>
		/// <value>The XML schema mapping path.</value>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Resources\\XmlSchemaMapping.xml")]
		public string XmlSchemaMappingPath
		{
			get
			{
				return ((string)(this["XmlSchemaMappingPath"]));
			}
			set
			{
				this["XmlSchemaMappingPath"] = value;
			}
		}
	}
}
