// Stand-in for MiniJSON (MiniJSON.Json): the same two calls, with parsing and writing handed on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Objects become Dictionary&lt;string,object&gt;, arrays List&lt;object&gt;, whole numbers long, other
		/// numbers double; strings, bools and null as they are. Invalid JSON gives null.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return toObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object toObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dict[property.Name] = toObject(property.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(toObject(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// Dictionaries as objects, lists and arrays as arrays, strings, numbers, bools and null;
		/// any other object as its string.
		/// </summary>
		public static string Serialize(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		static void write(Utf8JsonWriter writer, object value)
		{
			switch (value)
			{
				case null:
					writer.WriteNullValue();
					break;
				case string s:
					writer.WriteStringValue(s);
					break;
				case bool b:
					writer.WriteBooleanValue(b);
					break;
				case IDictionary dict:
					writer.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						writer.WritePropertyName(System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						write(writer, entry.Value);
					}
					writer.WriteEndObject();
					break;
				case IList list:
					writer.WriteStartArray();
					foreach (object item in list)
					{
						write(writer, item);
					}
					writer.WriteEndArray();
					break;
				case float f:
					writer.WriteNumberValue(f);
					break;
				case double d:
					writer.WriteNumberValue(d);
					break;
				case decimal m:
					writer.WriteNumberValue(m);
					break;
				case ulong u:
					writer.WriteNumberValue(u);
					break;
				case sbyte or byte or short or ushort or int or uint or long:
					writer.WriteNumberValue(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
					break;
				default:
					writer.WriteStringValue(System.Convert.ToString(value, CultureInfo.InvariantCulture));
					break;
			}
		}
	}
}
