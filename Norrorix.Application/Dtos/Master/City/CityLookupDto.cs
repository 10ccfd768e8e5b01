namespace Norrorix.Application.Dtos.Master.City;

/// <summary>
/// A city as a pick-list entry.
/// </summary>
public class CityLookupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
