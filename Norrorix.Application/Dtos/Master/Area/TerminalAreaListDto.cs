using Norrorix.Application.Dtos.Master.TerminalArea;

namespace Norrorix.Application.Dtos.Master.Area;

/// <summary>
/// A terminal area in a list, with its terminal's name.
/// </summary>
public class TerminalAreaListDto : TerminalAreaDto
{
    public string TerminalName { get; set; } = string.Empty;
}
