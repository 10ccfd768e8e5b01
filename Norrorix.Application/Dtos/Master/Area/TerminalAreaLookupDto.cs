namespace Norrorix.Application.Dtos.Master.Area;

/// <summary>
/// A terminal area as a pick-list entry.
/// </summary>
public class TerminalAreaLookupDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
