/*
 * Carries one outlet with its terminal area nested as a TerminalAreaDto, as
 * IOutletRepository.GetByIdAsync returns it.
 */
using Norrorix.Application.Dtos.Master.TerminalArea;

namespace Norrorix.Application.Dtos.Master.Outlet;

/// <summary>
/// An outlet with its whole terminal area.
/// </summary>
public class OutletDetailDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Floor { get; set; } = string.Empty;
    public string UnitNo { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string Remark { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
    /// <summary>
    /// With no TerminalAreaId here, the area's id is reachable only as TerminalAreaDto.Id, and that
    /// object may be null.
    /// </summary>
    public TerminalAreaDto? TerminalAreaDto { get; set; }
}
