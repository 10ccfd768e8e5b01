namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// A meter class: its name and the unit it measures in.
/// </summary>
public class MeterSubClass
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
}
