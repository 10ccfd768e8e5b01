namespace Norrorix.Application.Dtos.Master.Terminal;

/// <summary>
/// A terminal in a list.
/// </summary>
public class TerminalListDto : TerminalDto
{
}
