namespace Norrorix.Core.Enums;

/// <summary>
/// A meter's status, as the integer code stored in the database.
/// </summary>
public enum EnumMeterStatus
{
}
