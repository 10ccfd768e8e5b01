/*
 * Writes audit DateTime values as UTC text with milliseconds and a trailing Z, and reads such text
 * back through DateTime.Parse.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norrorix.DataAccess.Helper.Serialization.Converters;
public class DateTimeConverterForAudit : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return DateTime.Parse(reader.GetString());
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        // For example, local time 10:00:00.5 at UTC+2 is written as 08:00:00.500Z.
        writer.WriteStringValue(value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
    }
}
