namespace Norrorix.Application.Dtos.Master.Province;

/// <summary>
/// A province as a pick-list entry.
/// </summary>
public class ProvinceLookupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}
