namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// An area of the terminal with id TerminalId.
/// </summary>
public class TerminalArea
{
    public Guid Id { get; set; }
    public Guid TerminalId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string? Remark { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string ModifiedBy { get; set; } = string.Empty;
}
