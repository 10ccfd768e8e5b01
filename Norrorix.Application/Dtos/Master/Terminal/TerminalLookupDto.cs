namespace Norrorix.Application.Dtos.Master.Terminal;

/// <summary>
/// A terminal as a pick-list entry.
/// </summary>
public class TerminalLookupDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
