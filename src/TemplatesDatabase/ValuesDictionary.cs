using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using TypeUtilities;

namespace TemplatesDatabase
{
	/// <summary>
	/// Typed values by name, nestable, saved to XML as
	/// &lt;Value Name="x" Type="System.Single" Value="1.5"/&gt; and &lt;Values Name="y"&gt;...&lt;/Values&gt;.
	/// Type names are resolved through TypeCache and values converted by ValueStringConverter.
	/// </summary>
	public class ValuesDictionary
	{
		Dictionary<string, object> mValues = new Dictionary<string, object>();

		public IEnumerable<KeyValuePair<string, object>> Items { get { return mValues; } }

		/// <summary>Throws KeyNotFoundException for a missing key.</summary>
		public T GetValue<T>(string key)
		{
			return ConvertValue<T>(mValues[key]);
		}

		public T GetValue<T>(string key, T defaultValue)
		{
			object value;
			return mValues.TryGetValue(key, out value) ? ConvertValue<T>(value) : defaultValue;
		}

		public void SetValue<T>(string key, T value)
		{
			mValues[key] = value;
		}

		// A value loaded under a type name that did not resolve stays a string until asked for.
		static T ConvertValue<T>(object value)
		{
			if (value is T) return (T)value;
			if (value == null) return default(T);
			if (value is string) return (T)ValueStringConverter.ConvertFromString(typeof(T), (string)value);
			if (typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), value);
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public void Save(XElement node)
		{
			foreach (KeyValuePair<string, object> pair in mValues)
			{
				ValuesDictionary child = pair.Value as ValuesDictionary;
				if (child != null)
				{
					XElement element = new XElement("Values", new XAttribute("Name", pair.Key));
					child.Save(element);
					node.Add(element);
				}
				else if (pair.Value == null)
					node.Add(new XElement("Value", new XAttribute("Name", pair.Key)));
				else
					node.Add(new XElement("Value", new XAttribute("Name", pair.Key),
						new XAttribute("Type", pair.Value.GetType().FullName),
						new XAttribute("Value", ValueStringConverter.ConvertToString(pair.Value))));
			}
		}

		public void Load(XElement node)
		{
			foreach (XElement element in node.Elements())
			{
				string name = (string)element.Attribute("Name");
				if (element.Name == "Values")
				{
					ValuesDictionary child = new ValuesDictionary();
					child.Load(element);
					mValues[name] = child;
				}
				else if (element.Name == "Value")
				{
					string data = (string)element.Attribute("Value");
					Type type = data == null ? null : TypeCache.FindType((string)element.Attribute("Type"));
					mValues[name] = type == null ? data : ValueStringConverter.ConvertFromString(type, data);
				}
			}
		}
	}
}
