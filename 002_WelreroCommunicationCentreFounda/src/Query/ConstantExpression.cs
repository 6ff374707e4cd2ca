using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation.Serialization;

namespace Welrero.CommunicationCentre.Foundation.Query
{
  /// <summary>
  /// Represents a constant value.
  /// </summary>
  [Serializable]
  [XmlRoot(ElementName = "Query", Namespace = "http://www.welrero.nl/schemas/expression/2007")]
  public class ConstantExpression : Expression, IEquatable<ConstantExpression>
  {
    private object _value;
    private Expression _baseExpression;

    /// <summary>
    /// Initializes a new instance of the ConstantExpression class
    /// </summary>
    /// <param name="value"></param>
    /// <param name="baseExpression">The base expression in which this expression lives.</param>
    public ConstantExpression(object value, Expression baseExpression)
    {
      _value = value;
      BaseExpression = baseExpression;
    }

    // Needed for serialization
    internal ConstantExpression()
    { }

    /// <summary>
    /// Gets the value that this constant expression represents
    /// </summary>
    public object Value
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return _value; }
      [System.Diagnostics.DebuggerStepThrough]
      private set { _value = value; }
    }

    /// <summary>
    /// Gets the bae expression in which this expression lives.
    /// </summary>
    public override Expression BaseExpression
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return _baseExpression; }
      [System.Diagnostics.DebuggerStepThrough]
      protected internal set
      {
        if (value != null)
          _baseExpression = value.Builder;
        else
          _baseExpression = value;
      }
    }

    /// <summary>
    /// Gets the value for this expression or expressiontree.
    /// </summary>
    /// <param name="obj">The object/type that will be used to get the value from.</param>
    /// <returns>Always returns <see cref="Value"/>.</returns>
    public override object GetValue(BusinessObject obj, Session session)
    {
      return Value;
    }

    /// <summary>
    /// Gets the builder for this instance.
    /// </summary>
    public override ExpressionBuilder Builder
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        if (_baseExpression != null)
          return _baseExpression.Builder;
        return null;
      }
    }

    /// <summary>
    /// Gets whether the final value of this expression is a value expression.
    /// </summary>
    /// <returns><c>true</c> because this is a value expression.</returns>
    public override bool IsValueExpression()
    {
      return true;
    }

    /// <summary>
    /// Creates a deep copy of this instance.
    /// </summary>
    /// <returns>A deep copy of this instance.</returns>
    public override object Clone()
    {
      ConstantExpression value = new ConstantExpression();
      CloneTo(value);
      return value;
    }

    protected override void CloneTo(Expression clone)
    {
      base.CloneTo(clone);

      if (!(clone is ConstantExpression))
        throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, Resources.InvalidType, clone.GetType().Name, GetType().Name), "clone");

      var value = (ConstantExpression)clone;

      if (Value != null)
      {
        var cloneable = Value as ICloneable;
        if (cloneable != null)
          value.Value = cloneable.Clone();
        else
          value.Value = Value;
      }
    }

    /// <summary>
    /// Serializes this instance to the specified writer.
    /// </summary>
    /// <param name="writer">The writer to serialize this instance to.</param>
    protected internal override void WriteXml(XmlWriter writer)
    {
      WriteXml(writer, "ConstantExpression");
    }

    /// <summary>
    /// Serializes this instance to the specified writer.
    /// </summary>
    /// <param name="writer">The writer to serialize this instance to.</param>
    /// <param name="elementName"></param>
    protected internal override void WriteXml(XmlWriter writer, string elementName)
    {
      writer.WriteStartElement(elementName ?? "ConstantExpression");
      base.WriteXml(writer, elementName);

      // Write type (Should be fully qualified!)
      if (Value == null)
      {
        writer.WriteAttributeString("Type", typeof(object).AssemblyQualifiedName);
      }
      else
      {
        writer.WriteAttributeString("Type", Value.GetType().AssemblyQualifiedName);

        // Write value (not really supporting complexTypes)
        var converter = TypeDescriptor.GetConverter(Value.GetType());

        if (Value is string)
        {
          writer.WriteAttributeString("Value", (string)Value);
        }
        else if (Value is DateTime)
        {
          writer.WriteAttributeString("Value", ((DateTime)Value).ToString("o", CultureInfo.InvariantCulture));
        }
        else if (converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
        {
          string val = (string)converter.ConvertTo(Value, typeof(string));
          writer.WriteAttributeString("Value", val);
        }
        else
        {
          if (!(Value.GetType().IsSerializable))
          {
            var valueEnum = Value as IEnumerable;
            if (valueEnum != null)
            {
              IEnumerator e = valueEnum.GetEnumerator();
              ArrayList values = new ArrayList();
              while (e.MoveNext())
                values.Add(e.Current);

              object[] values2 = values.ToArray();
              if (values2.Any(o => (o != null && !o.GetType().IsSerializable)))
                throw new XmlSerializationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ExpressionSerialization_ValueNotSerializable, Value.GetType().FullName));

              Value = values2;
            }
            else
            {
              throw new XmlSerializationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ExpressionSerialization_ValueNotSerializable, Value.GetType().FullName));
            }
          }

          // Binary Serialization if it is -not- a string and -cannot- convert to string
          writer.WriteStartElement("Value");

          using (MemoryStream stm = new MemoryStream())
          {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stm, Value);
            byte[] value = stm.ToArray();
            writer.WriteString(Convert.ToBase64String(value));
          }

          writer.WriteEndElement();
        }
      }

      writer.WriteEndElement();
    }

    protected internal override void ReadXml(XPathNavigator xpathNavigator, IXmlNamespaceResolver namespaceManager, ExpressionBuilder builder)
    {
      BaseExpression = builder;

      base.ReadXml(xpathNavigator, namespaceManager, builder);

      XPathNavigator node = xpathNavigator.SelectSingleNode("@Type") ?? xpathNavigator.SelectSingleNode("*/@Type");

      if (node == null || string.IsNullOrEmpty(node.Value))
        throw new XmlException(String.Format(CultureInfo.CurrentCulture, Resources.CSF_Query_ElementMissingAttributeValue, "ConstantExpression", "Type"));

      var targetType = Type.GetType(node.Value, true, true);

      // see if a value attribute is available
      var value = xpathNavigator.SelectSingleNode("@Value") ?? xpathNavigator.SelectSingleNode("*/@Value");

      // there is a value attribute, use the attribute value
      if (value != null)
      {
        if (value.Value != null)
        {
          var converter = TypeDescriptor.GetConverter(targetType);
          Value = converter.ConvertFrom(value.Value);
        }
      }
      // there is no value attribute, read value from element value
      else
      {
        value = xpathNavigator.SelectSingleNode("e:Value", namespaceManager) ?? xpathNavigator.SelectSingleNode("*/e:Value", namespaceManager);
        if (value != null)
        {
          string val = value.Value;
          if (val != null && val.Length > 0)
          {
            // We have binary data: only the kinds of values WriteXml writes there are read back
            using (MemoryStream stm = new MemoryStream(Convert.FromBase64String(val)))
            {
              BinaryFormatter formatter = new BinaryFormatter();
              formatter.Binder = new ValueBinder();
              Value = formatter.Deserialize(stm);
            }
          }
        }
      }

    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The other object to compare to this intance.</param>
    /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
    public bool Equals(ConstantExpression other)
    {
      if (other == null)
        return false;

      if (!ValuesAreEqual(Value, other.Value))
        return false;
      if (!Equals(BaseExpression, other.BaseExpression))
        return false;
      if (!Equals(Builder, other.Builder))
        return false;

      return base.Equals(other);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The other object to compare to this intance.</param>
    /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
    public override bool Equals(Expression other)
    {
      return Equals(other as ConstantExpression);
    }

    private bool ValuesAreEqual(object obj1, object obj2)
    {
      if (ReferenceEquals(obj1, obj2))
        return true;

      if (Equals(obj1, obj2))
        return true;

      var co1 = obj1 as IComparable;
      if (co1 != null)
      {
        var co2 = obj2 as IComparable;
        if (co2 == null)
          return false;

        try
        {
          return co1.CompareTo(co2) == 0;
        }
        catch (ArgumentException)
        {
          return false;
        }
      }
      var en1 = obj1 as IEnumerable;
      if (en1 != null)
      {
        var en2 = obj2 as IEnumerable;
        if (en2 == null)
          return false;

        var items1 = new ArrayList();
        var items2 = new ArrayList();

        foreach (var o in en1)
          items1.Add(o);
        foreach (var o in en2)
          items2.Add(o);

        if (items1.Count != items2.Count)
          return false;

        foreach (var item in items1)
        {
          bool item1Found = false;
          for (int i = items2.Count - 1; i >= 0; i--)
          {
            if (ValuesAreEqual(item, items2[i]))
            {
              item1Found = true;
              items2.RemoveAt(i);
              break;
            }
          }

          if (!item1Found)
            return false;
        }

        return true;
      }

      return false;
    }


    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object. </param>
    /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as ConstantExpression);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and 
    /// data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
      int value = typeof(ConstantExpression).GetHashCode();

      if (BaseExpression != null)
        value = value ^ BaseExpression.GetHashCode();

      if (Builder != null)
        value = value ^ Builder.GetHashCode();

      if (Value != null && !(Value is IComparable) && !(Value is IEnumerable))
        value = value ^ Value.GetHashCode();

      return value;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      if (Value != null)
      {
        if (Value is Enum)
        {
          return Value.GetType().Name + "." + Value.ToString();
        }
        else if (Value.GetType().Name == "String")
        {
          return string.Format(CultureInfo.InvariantCulture, @"""{0}""", Value.ToString());
        }
        else
        {
          return Value.ToString();
        }

      }
      else
        return base.ToString();
    }

    /// <summary>
    /// Binds the types of the binary values WriteXml writes for a query: simple values (primitives,
    /// strings, dates, decimals, guids, time spans, enums) and arrays and lists of them. Any other
    /// type throws a SerializationException.
    /// </summary>
    private sealed class ValueBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        Type type = Type.GetType(typeName + ", " + assemblyName, false);
        if (type == null || !IsQueryValue(type))
          throw new SerializationException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ExpressionSerialization_ValueTypeNotRead, typeName));
        return type;
      }

      private static bool IsQueryValue(Type type)
      {
        if (type.IsArray)
          return IsQueryValue(type.GetElementType());
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
          return IsQueryValue(type.GetGenericArguments()[0]);

        // The items of an object[] or a List<object> are bound one by one.
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(DateTime)
          || type == typeof(decimal) || type == typeof(Guid) || type == typeof(TimeSpan);
      }
    }
  }
}
