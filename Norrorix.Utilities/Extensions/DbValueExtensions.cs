using System.Diagnostics.CodeAnalysis;
using Npgsql;

namespace Norrorix.Utilities.Extensions;

/// <summary>
/// Turns parameter values into DBNull where they are unset, and reads columns by name with a
/// fallback for SQL NULL. The readers take an NpgsqlDataReader, so that they win over the by-name
/// readers that System.Data declares for every DbDataReader.
/// </summary>
public static class DbValueExtensions
{
    /// <summary>
    /// Null gives DBNull, and so does a blank string when blankAsNull is set; anything else is
    /// returned as it is.
    /// </summary>
    public static object ToDBNull(this object? value, bool blankAsNull = false) =>
        value is null || (blankAsNull && value is string text && string.IsNullOrWhiteSpace(text)) ? DBNull.Value : value;

    private static T Read<T>(NpgsqlDataReader reader, string column, T fallback)
    {
        int ordinal = reader.GetOrdinal(column);
        return reader.IsDBNull(ordinal) ? fallback : reader.GetFieldValue<T>(ordinal);
    }

    [return: NotNullIfNotNull(nameof(fallback))]
    public static string? GetString(this NpgsqlDataReader reader, string column, string? fallback = "") => Read(reader, column, fallback);

    public static Guid GetGuid(this NpgsqlDataReader reader, string column, Guid fallback = default) => Read(reader, column, fallback);

    public static bool GetBool(this NpgsqlDataReader reader, string column, bool fallback = false) => Read(reader, column, fallback);

    public static DateTime GetDateTime(this NpgsqlDataReader reader, string column, DateTime fallback = default) => Read(reader, column, fallback);

    public static decimal GetDecimal(this NpgsqlDataReader reader, string column, decimal fallback = 0) => Read(reader, column, fallback);
}
