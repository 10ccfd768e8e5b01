/*
 * Carries one terminal area with its parent terminal nested as a TerminalDto, as
 * ITerminalAreaRepository.GetByIdAsync returns it.
 */
using Norrorix.Application.Dtos.Master.Terminal;

namespace Norrorix.Application.Dtos.Master.Area;

/// <summary>
/// A terminal area with its whole terminal.
/// </summary>
public class TerminalAreaDetailDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string Remark { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
    /// <summary>
    /// Nullable, and there is no TerminalId here, so the parent's id is reachable only as
    /// Terminal.Id.
    /// </summary>
    public TerminalDto? Terminal { get; set; }
}
