namespace Norrorix.Core.Enums;

/// <summary>
/// A meter's type, as the integer code stored in the database.
/// </summary>
public enum EnumMeterType
{
}
