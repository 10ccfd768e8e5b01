/*
 * Provides one shared JsonSerializerOptions for audit records: compact output, camelCase names,
 * null properties left out, and relaxed escaping.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Norrorix.DataAccess.Helper.Serialization.Converters;

namespace Norrorix.DataAccess.Helper.Serialization;
public static class AuditJsonOptions
{
    /// <summary>
    /// Enums are written as camelCase strings, and numeric values are still accepted. DateTime
    /// values go through DateTimeConverterForAudit.
    /// </summary>
    public static readonly JsonSerializerOptions Default = new JsonSerializerOptions
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true),
            new DateTimeConverterForAudit()
        }
    };
}
