/*
 * Round-trips a sample retention scheme through the JSON and XML serializers and checks CSV
 * output, covering null, empty and malformed input too. Scheme builds a new instance on every
 * call, so each equality check compares separate objects.
 */
using VallaNo.Data;
using VallaNo.IO;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class SerializerTests
    {
        private static DataRetentionScheme Scheme() => DataRetentionScheme.AsIncremental(14, true, true, false, 4, 6, 0);

        [Fact]
        public void JsonRoundTripLeavesOutTheDisplayName()
        {
            string json = JsonObjectSerializer.Serialize(Scheme());
            // DisplayName is left out of the JSON, yet the copy shows the same name, so the name
            // is rebuilt from the scheme's data.
            Assert.DoesNotContain("DisplayName", json);
            var copy = JsonObjectSerializer.Deserialize<DataRetentionScheme>(json);
            Assert.Equal(Scheme(), copy);
            Assert.Equal(Scheme().DisplayName, copy.DisplayName);

            // Null serializes to an empty string, and an empty string deserializes to null. A
            // truncated document makes TryDeserialize return false instead of throwing.
            Assert.Equal(string.Empty, JsonObjectSerializer.Serialize<DataRetentionScheme>(null));
            Assert.Null(JsonObjectSerializer.Deserialize("", typeof(DataRetentionScheme)));
            Assert.False(JsonObjectSerializer.TryDeserialize("{", out DataRetentionScheme _));
        }

        [Fact]
        public void XmlRoundTrip()
        {
            string xml = XmlObjectSerializer.Serialize(Scheme());
            Assert.Equal(Scheme(), XmlObjectSerializer.Deserialize<DataRetentionScheme>(xml));
            Assert.False(XmlObjectSerializer.TryDeserialize("<DataRetentionScheme>", out DataRetentionScheme _));
            // Both an unclosed element and empty text fail without throwing.
            Assert.False(XmlObjectSerializer.TryDeserialize("", out DataRetentionScheme _));
        }

        [Fact]
        public void CsvWritesValuePropertiesOrTheNamedOnes()
        {
            var item = new NamedValue<double>(1.5, "a, \"b\"");
            // With no column names, only the Value column is written, so the Name property is
            // absent.
            Assert.Equal("Value\r\n1.5\r\n", CsvSerializer.Serialize(item));
            var rows = new object[] { item, new RetentionInterval(RetentionUnits.Day, 7), null };
            // The name holds a comma and quotes, so it is wrapped in quotes with each inner quote
            // doubled. The interval row writes only "7" with no empty fields for the other
            // columns, and the null row writes no line at all.
            Assert.Equal("Name,Missing,Value\r\n\"a, \"\"b\"\"\",1.5\r\n7\r\n", CsvSerializer.Serialize(rows, new[] { "Name", "Missing", "Value" }));
        }
    }
}
