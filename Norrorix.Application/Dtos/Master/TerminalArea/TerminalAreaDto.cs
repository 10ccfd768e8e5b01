namespace Norrorix.Application.Dtos.Master.TerminalArea;

/// <summary>
/// A terminal area with its terminal's id and its audit columns.
/// </summary>
public class TerminalAreaDto
{
    public Guid Id { get; set; }
    public Guid TerminalId { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string Remark { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
}
