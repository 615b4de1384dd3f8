/*
 * Reads and writes typed values in XML elements, matching child elements by local name in any
 * namespace. Scalar text goes through StringExtensions.Parse, while types implementing
 * IGSerializable build themselves from, or into, a whole element. ParseValue throws on any
 * failure; ParseValueOrDefault and the element, list and dictionary readers built on it log and
 * fall back to defaults. The Add helpers write the layout those readers expect by default: list
 * items tagged by type name, dictionary entries tagged KeyType_ValueType holding key and value
 * children.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.GLib
{
	public static class XElementExtensions
	{
		public static T? ParseValue<T>(this XElement element)
		{
			GAssert.ArgumentIsNotNull(() => element, nameof(element));
			// Value is the concatenated text of all descendants, so an element with only empty
			// children fails here.
			GAssert.IsNotNullOrEmpty(() => element.Value, "element has no value");

			var type = typeof(T);

			// IGSerializable types need a public parameterless constructor and read the whole
			// element, not just its text.
			if (type.Implements<IGSerializable>())
			{
#pragma warning disable CA1031 // Do not catch general exception types
				try
				{
					var obj = Activator.CreateInstance<T>();
					((IGSerializable)obj!).Deserialize(element);
					return obj;
				}
				catch
				{
					GLog.Verbose("Failed to parse deserializable element: {0}", element.Name);
					throw;
				}
#pragma warning restore CA1031 // Do not catch general exception types
			}

			var value = element.Value;
#pragma warning disable CA1031 // Do not catch general exception types
			try
			{
				// Strings are returned as-is because string has no Parse method for
				// StringExtensions.Parse to find.
				var oResult = type == typeof(string)
					? (T)(object)value
					: value.Parse<T>();

				return oResult;
			}
			catch
			{
				GLog.Verbose("Failed to parse element: {0}", element.Name);
				GLog.Verbose("    from value: {0}", value);
				throw;
			}
#pragma warning restore CA1031 // Do not catch general exception types
		}

		/// <summary>
		/// Lenient counterpart of ParseValue: a null or empty element, or any parse or deserialize
		/// failure, returns defaultValue instead of throwing.
		/// </summary>
		public static T? ParseValueOrDefault<T>(this XElement element, T? defaultValue)
		{
			if (element == null || string.IsNullOrEmpty(element.Value))
			{
				return defaultValue;
			}

			var type = typeof(T);

			if (type.Implements<IGSerializable>())
			{
#pragma warning disable CA1031 // Do not catch general exception types
				try
				{
					var obj = Activator.CreateInstance<T>();
					((IGSerializable)obj!).Deserialize(element);
					return obj;
				}
				catch
				{
					GLog.Verbose("Failed to parse deserializable element: {0}", element.Name);
					return defaultValue;
				}
#pragma warning restore CA1031 // Do not catch general exception types
			}

			var value = element.Value;
#pragma warning disable CA1031 // Do not catch general exception types
			try
			{
				var oResult = type == typeof(string)
					? (T)(object)value
					: value.Parse<T>();

				return oResult;
			}
			catch
			{
				GLog.Verbose("Failed to parse element: {0}", element.Name);
				GLog.Verbose("    from value: {0}", value);
				return defaultValue;
			}
#pragma warning restore CA1031 // Do not catch general exception types
		}

		public static T? ParseElementAnyNS<T>(this XElement source, string localName)
		{
			// Falls back to GType's default value for T when the child is missing or unparsable.
			return source.ParseElementAnyNS(localName, GType.GetDefaultValue<T>());
		}

		public static T? ParseElementAnyNS<T>(this XElement source, string localName, T? defaultValue)
		{
			// Only direct children are searched; the first with a matching local name wins.
			var element = source.ElementAnyNS(localName);
			if (element == null)
			{
				GLog.Verbose("Failed to find element named: {0}", localName);
				return defaultValue;
			}

			return element.ParseValueOrDefault(defaultValue);
		}

		public static List<T> ParseListAnyNS<T>(this XElement source, string localName, string itemTag = "")
		{
			return source.ParseListAnyNS(localName, new List<T>(), itemTag);
		}

		/// <summary>
		/// A missing container returns the defaultValues list instance itself rather than a new
		/// list.
		/// </summary>
		public static List<T> ParseListAnyNS<T>(this XElement source, string localName, List<T> defaultValues, string itemTag = "")
		{
			var element = source.ElementAnyNS(localName);
			if (element == null)
			{
				GLog.Verbose("Failed to find element named: {0}", localName);
				return defaultValues;
			}

			var list = new List<T>();

			// Items default to T's simple type name, so List<int> items are read from Int32
			// elements.
			itemTag = !string.IsNullOrEmpty(itemTag) ? itemTag : typeof(T).Name;

			var itemElements = element.ElementsAnyNS(itemTag);

			T? defaultValue = default;
			foreach (var itemElement in itemElements)
			{
				var item = itemElement.ParseValueOrDefault(defaultValue);
				// Failed items and items equal to default(T) are both dropped: Int32 items 5, 0
				// and x yield [5].
				if (item == null || item.Equals(defaultValue))
				{
					GLog.Verbose("Failed to parse item for list: {0}", localName);
					GLog.Verbose("    from value: {0}", itemElement.Value);
				}
				else
				{
					list.Add(item);
				}
			}

			return list;
		}

		public static Dictionary<TKey, TValue> ParseDictionaryAnyNS<TKey, TValue>(this XElement source, string localName, string entryTag = "", string keyTag = "", string valueTag = "") where TKey : notnull
		{
			return source.ParseDictionaryAnyNS(localName, new Dictionary<TKey, TValue>(), entryTag, keyTag, valueTag);
		}

		public static Dictionary<TKey, TValue> ParseDictionaryAnyNS<TKey, TValue>(this XElement source, string localName, Dictionary<TKey, TValue> defaultValues, string entryTag = "", string keyTag = "", string valueTag = "") where TKey : notnull
		{
			var element = source.ElementAnyNS(localName);
			if (element == null)
			{
				GLog.Verbose("Failed to find element named: {0}", localName);
				return defaultValues;
			}

			var dictionary = new Dictionary<TKey, TValue>();

			keyTag = !string.IsNullOrEmpty(keyTag) ? keyTag : typeof(TKey).Name;
			valueTag = !string.IsNullOrEmpty(valueTag) ? valueTag : typeof(TValue).Name;
			// Defaults give Dictionary<string, int> entries named String_Int32 with String and
			// Int32 children, matching AddDictionary's layout.
			entryTag = !string.IsNullOrEmpty(entryTag) ? entryTag : $"{keyTag}_{valueTag}";

			var entryElements = element.ElementsAnyNS(entryTag);

			TKey? defaultKey = default;
			TValue? defaultValue = default;
			foreach (var entryElement in entryElements)
			{
				var keyElement = entryElement.ElementAnyNS(keyTag);
				if (keyElement == null)
				{
					GLog.Verbose("Failed to find key element from entry: {0}", entryElement.Value);
					continue;
				}

				var valueElement = entryElement.ElementAnyNS(valueTag);
				if (valueElement == null)
				{
					GLog.Verbose("Failed to find value element from entry: {0}", entryElement.Value);
					continue;
				}

				var key = keyElement.ParseValueOrDefault(defaultKey);
				var value = valueElement.ParseValueOrDefault(defaultValue);

				// Entries missing a key or value child, failing to parse, or parsing to a default
				// such as 0 or null are logged and skipped.
				if (key == null || key.Equals(defaultKey) || value == null || value.Equals(defaultValue))
				{
					GLog.Verbose("Failed to deserialize entry for dictionary: {0}", localName);
					GLog.Verbose("     from key: {0}", keyElement.Value);
					GLog.Verbose("    and value: {0}", valueElement.Value);
				}
				else
				{
					// Dictionary.Add throws ArgumentException if two entries parse to the same
					// key.
					dictionary.Add(key!, value);
				}
			}

			return dictionary;
		}

		public static XElement AddElement<T>(this XElement source, string elementName, T? content)
		{
			var type = typeof(T);
			// Null content skips serialization and, in the last branch, writes an empty element
			// that ParseValueOrDefault reads back as the default.
			if (content != null && type.Implements<IGSerializable>())
			{
#pragma warning disable CA1031 // Do not catch general exception types
				try
				{
					// Serialize builds the whole element; if it throws, the failure is logged and
					// nothing is added.
					var element = ((IGSerializable)content).Serialize(elementName);
					source.Add(element);
				}
				catch
				{
					GLog.Verbose("Failed to serialize element: {0}", elementName);
				}
#pragma warning restore CA1031 // Do not catch general exception types
			}
			else if (type == typeof(DateTime))
			{
				// The round-trip "o" format keeps the DateTimeKind, which Parse<T> reads back with
				// RoundtripKind.
				var text = ((DateTime)(object)content!).ToString("o");
				source.Add(new XElement(elementName, text));
			}
			else
			{
				source.Add(new XElement(elementName, content));
			}

			return source;
		}

		public static XElement AddList<T>(this XElement source, string elementName, List<T> items)
		{
			return source.AddList(elementName, null, items);
		}

		public static XElement AddList<T>(this XElement source, string elementName, string? itemTag, List<T> items)
		{
			// A null list still writes an empty container element.
			var itemsElement = new XElement(elementName);
			if (items != null)
			{
				foreach (var item in items)
				{
					// Without itemTag each item is named after its runtime type, while
					// ParseListAnyNS defaults to typeof(T).Name, so items whose runtime type
					// differs from T are found on reading only when the same tag is given.
					var type = item!.GetType().Name;
					itemsElement.AddElement(itemTag ?? type, item);
				}
			}

			source.Add(itemsElement);
			return source;
		}

		public static XElement AddDictionary<TKey, TValue>(this XElement source, string elementName, Dictionary<TKey, TValue> entries) where TKey : notnull
		{
			var keyType = typeof(TKey).Name;
			var valueType = typeof(TValue).Name;
			// Same entry naming as the ParseDictionaryAnyNS defaults, for example String_Int32.
			var entryTag = $"{keyType}_{valueType}";

			return source.AddDictionary(elementName, entryTag, keyType, valueType, entries);
		}

		public static XElement AddDictionary<TKey, TValue>(this XElement source, string elementName, string entryTag, Dictionary<TKey, TValue> entries) where TKey : notnull
		{
			var keyType = typeof(TKey).Name;
			var valueType = typeof(TValue).Name;
			return source.AddDictionary(elementName, entryTag, keyType, valueType, entries);
		}

		public static XElement AddDictionary<TKey, TValue>(this XElement source, string elementName, string entryTag, string keyTag, string valueTag, Dictionary<TKey, TValue> entries) where TKey : notnull
		{
			var dictionaryElement = new XElement(elementName);
			if (entries != null)
			{
				foreach (var key in entries.Keys)
				{
					// Each entry holds its key and value as child elements, each written through
					// AddElement's rules.
					var entryElement = new XElement(entryTag)
						.AddElement(keyTag, key)
						.AddElement(valueTag, entries[key]);

					dictionaryElement.Add(entryElement);
				}
			}

			source.Add(dictionaryElement);
			return source;
		}
	}
}
