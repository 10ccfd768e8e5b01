namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// An outlet in the terminal area with id TerminalAreaId, placed by floor and unit number.
/// </summary>
public class Outlet
{
    public Guid Id { get; set; }
    public Guid TerminalAreaId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Floor { get; set; }
    public string? UnitNo { get; set; }
    public bool Status { get; set; }
    public string? Remark { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string ModifiedBy { get; set; } = string.Empty;
}
