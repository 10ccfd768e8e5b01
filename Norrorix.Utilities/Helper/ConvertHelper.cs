namespace Norrorix.Utilities.Helper;

/// <summary>
/// Converts database values, which may be null or DBNull, into plain .NET values, and unset .NET
/// values into DBNull for parameters. Every method can be called as an extension or statically.
/// </summary>
public static class ConvertHelper
{
    private static bool IsNull(object? value) => value is null || value is DBNull;

    /// <summary>
    /// Null or DBNull gives an empty string.
    /// </summary>
    public static string NullToString(this object? value) => IsNull(value) ? string.Empty : value!.ToString() ?? string.Empty;

    public static bool NullToBool(this object? value, bool fallback = false) => IsNull(value) ? fallback : Convert.ToBoolean(value);

    public static int NullToInt(this object? value) => IsNull(value) ? 0 : Convert.ToInt32(value);

    public static long NullToInt64(this object? value) => IsNull(value) ? 0 : Convert.ToInt64(value);

    public static double NullToDouble(this object? value) => IsNull(value) ? 0 : Convert.ToDouble(value);

    public static decimal NullToDecimal(this object? value, decimal fallback) => IsNull(value) ? fallback : Convert.ToDecimal(value);

    public static DateTime NullToDateTime(this object? value, DateTime fallback = default) => IsNull(value) ? fallback : Convert.ToDateTime(value);

    public static Guid NullToGuid(this object? value) => IsNull(value) ? Guid.Empty : value is Guid guid ? guid : Guid.Parse(value!.ToString()!);

    /// <summary>
    /// 0 is an id that was never set, so it is sent as DBNull and the database chooses the id.
    /// </summary>
    public static object IntToDBNull(this int value) => value == 0 ? DBNull.Value : value;

    public static object IntToDBNull(this int? value) => value.HasValue ? IntToDBNull(value.Value) : DBNull.Value;

    /// <summary>
    /// Null, and a blank string unless blankAsNull is false, is sent as DBNull.
    /// </summary>
    public static object StringToDBNull(this string? value, bool blankAsNull = true) =>
        value is null || (blankAsNull && string.IsNullOrWhiteSpace(value)) ? DBNull.Value : value;

    /// <summary>
    /// A bool always has a value, so it is sent as it is.
    /// </summary>
    public static object BoolToDbNull(this bool value) => value;
}
