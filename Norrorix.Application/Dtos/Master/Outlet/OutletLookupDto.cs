namespace Norrorix.Application.Dtos.Master.Outlet;

/// <summary>
/// An outlet as a pick-list entry.
/// </summary>
public class OutletLookupDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
