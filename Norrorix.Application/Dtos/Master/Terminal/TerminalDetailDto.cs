namespace Norrorix.Application.Dtos.Master.Terminal;

/// <summary>
/// One terminal, found by its id.
/// </summary>
public class TerminalDetailDto : TerminalDto
{
}
