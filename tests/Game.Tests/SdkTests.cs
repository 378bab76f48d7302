using System.Collections.Generic;
using System.Globalization;
using MiniJSON;
using Xunit;

public class SdkTests
{
	[Fact]
	public void MiniJsonRoundTripsNestedData()
	{
		// Numbers are read and written the same under a culture with a decimal comma.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			roundTrip();
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	static void roundTrip()
	{
		string text = "{\"name\":\"a \\\"quoted\\\" \\\\ line\\nbreak \\u00e9\",\"count\":42,\"big\":9007199254740993,"
			+ "\"ratio\":0.25,\"whole\":2.0,\"on\":true,\"off\":false,\"none\":null,"
			+ "\"items\":[1,-2.5,\"x\",[],{\"deep\":[null,{\"k\":\"v\"}]}],\"empty\":{}}";

		Dictionary<string, object> parsed = (Dictionary<string, object>)Json.Deserialize(text);
		AssertShape(parsed);
		// A number written with a point is a double even when whole (written back as 2, it reads as long).
		Assert.IsType<double>(parsed["whole"]);
		Assert.Equal(2.0, (double)parsed["whole"]);

		// What Serialize writes parses back to the same data.
		AssertShape((Dictionary<string, object>)Json.Deserialize(Json.Serialize(parsed)));

		// Arrays and other numeric types are written as JSON too; invalid JSON gives null.
		Dictionary<string, object> written = new Dictionary<string, object>
		{
			{ "array", new object[] { 3, 1.5f, (byte)7 } },
			{ "strings", new Dictionary<string, string> { { "k", "v" } } }
		};
		Assert.Equal("{\"array\":[3,1.5,7],\"strings\":{\"k\":\"v\"}}", Json.Serialize(written));
		Assert.Null(Json.Deserialize("{\"a\":"));
		Assert.Null(Json.Deserialize(""));
	}

	static void AssertShape(Dictionary<string, object> d)
	{
		Assert.Equal("a \"quoted\" \\ line\nbreak \u00e9", d["name"]);
		Assert.Equal(42L, d["count"]);
		Assert.Equal(9007199254740993L, d["big"]);
		Assert.Equal(0.25, d["ratio"]);
		Assert.Equal(true, d["on"]);
		Assert.Equal(false, d["off"]);
		Assert.True(d.ContainsKey("none"));
		Assert.Null(d["none"]);
		Assert.Empty((Dictionary<string, object>)d["empty"]);

		List<object> items = (List<object>)d["items"];
		Assert.Equal(5, items.Count);
		Assert.Equal(1L, items[0]);
		Assert.Equal(-2.5, items[1]);
		Assert.Equal("x", items[2]);
		Assert.Empty((List<object>)items[3]);
		List<object> deep = (List<object>)((Dictionary<string, object>)items[4])["deep"];
		Assert.Null(deep[0]);
		Assert.Equal("v", ((Dictionary<string, object>)deep[1])["k"]);
	}
}
