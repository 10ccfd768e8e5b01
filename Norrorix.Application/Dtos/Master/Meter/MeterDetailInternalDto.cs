/*
 * Holds every stored field of one meter as IMeterRepository.GetMeterByNo returns it, with type,
 * sub-class and status typed as enums.
 */
using Norrorix.Core.Enums;
using Norrorix.Core.Enums.External;

namespace Norrorix.Application.Dtos.Master.Meter;

/// <summary>
/// Every stored field of one meter, for use inside the back end.
/// </summary>
public class MeterDetailInternalDto
{
    public int Id { get; set; }
    public EnumMeterType Type { get; set; }
    public EnumMeterSubClass SubClass { get; set; }
    /// <summary>
    /// Every string property defaults to empty rather than null, so a field that is never set reads
    /// as "".
    /// </summary>
    public string Model { get; set; } = string.Empty;
    public int KRN { get; set; }
    public string MNO { get; set; } = string.Empty;
    public long MNONoCheck { get; set; }
    /// <summary>
    /// A string, matching the parameter of ISTS_ModularRepository.GetSTSModularBySGC, so it can be
    /// passed straight through.
    /// </summary>
    public string SGC { get; set; } = string.Empty;
    public string UsedSGC { get; set; } = string.Empty;
    public double UsageAmperage { get; set; }
    public int TI { get; set; }
    public EnumMeterStatus Status { get; set; }
    public string Tag { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
}
