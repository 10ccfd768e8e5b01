namespace Norrorix.Core.Enums.External;

/// <summary>
/// A meter's sub-class: the meter class id less one.
/// </summary>
public enum EnumMeterSubClass
{
}
