namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// A terminal, the top of the terminal, area and outlet hierarchy.
/// </summary>
public class Terminal
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string? Remark { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string ModifiedBy { get; set; } = string.Empty;
}
