namespace Norrorix.Application.Dtos.Master.Country;

/// <summary>
/// A country as a pick-list entry.
/// </summary>
public class CountryLookupDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
