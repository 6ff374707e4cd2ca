/*
 * Turns expression objects into XML strings and back for use as a TypeConverter. ConvertTo
 * serializes any Expression with an XmlSerializer built for its runtime type. ConvertFrom loads
 * the text once as an XmlDocument only to find which expression element sits under the Query root.
 * It then picks the matching .NET type from that element's local name and deserializes the whole
 * original string as that type.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation.Properties;

namespace Welrero.CommunicationCentre.Foundation.Query
{
    internal class ExpressionConverter : TypeConverter
    {
        #region Public Methods

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return typeof(string).IsAssignableFrom(sourceType) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return typeof(string).IsAssignableFrom(destinationType) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (!this.CanConvertTo(context, destinationType))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }
            // A value that is not an Expression, null included, becomes an empty string, and
            // ConvertFrom turns an empty string back into null.
            var expr = value as Expression;
            if (expr == null)
            {
                return string.Empty;
            }
            // The serializer is built for the runtime type, so a derived expression writes its own
            // members rather than only those of its declared base type.
            XmlSerializer serializer = new XmlSerializer(value.GetType());
            var sb = new System.Text.StringBuilder();
            using (StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                using (var writer = new XmlTextWriter(sw))
                {
                    serializer.Serialize(writer, expr);
                }
            }
            return sb.ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if ((value == null) || (!this.CanConvertFrom(context, value.GetType())))
            {
                return base.ConvertFrom(context, culture, value);
            }
            var strValue = value as string;
            if ((strValue == null) || (strValue.Length == 0))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // text.
            doc.XmlResolver = null;
            doc.LoadXml(strValue);
            XPathNavigator node = doc.CreateNavigator();
            XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
            manager.AddNamespace("ns0", "http://www.welrero.nl/schemas/expression/2007");
            // A builder without an expression has only its view: the first ViewExpression stands for it.
            XPathNavigator exprNode = node.SelectSingleNode("/ns0:Query/*[contains(local-name(), 'Expression')] | /ns0:Query/ns0:View/ns0:ViewExpression", manager);
            if (exprNode == null)
            {
                throw new ArgumentException(Resources.ExpressionConverter_InvalidXml, "value");
            }
            Type expressionType = null;
            // All four relation element names map to RelationExpression, so that one type is
            // deserialized from any of them, and a ViewExpression yields a whole
            // ExpressionBuilder.
            switch (exprNode.LocalName)
            {
                case "LogicalExpression":
                    expressionType = typeof(LogicalExpression);
                    break;
                case "BetweenRelationExpression":
                case "CompareRelationExpression":
                case "MatchRelationExpression":
                case "ExistsRelationExpression":
                    expressionType = typeof(RelationExpression);
                    break;
                case "OrderExpression":
                    expressionType = typeof(OrderExpression);
                    break;
                case "ViewExpression":
                    expressionType = typeof(ExpressionBuilder);
                    break;
                default:
                    throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, Resources.ExpressionConverter_InvalidExpressionType, exprNode.LocalName), "value");
            }
            // The document loaded above serves only to choose the type; the serializer parses the
            // whole original string again, Query root included.
            using (TextReader reader = new StringReader(strValue))
            {
                var serializer = new XmlSerializer(expressionType);
                return serializer.Deserialize(reader);
            }
        }

        #endregion
    }
}
