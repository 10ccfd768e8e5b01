namespace Norrorix.Application.Dtos.Master.Terminal;

/// <summary>
/// A terminal with its audit columns. Remark may be null.
/// </summary>
public class TerminalDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string? Remark { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
}
