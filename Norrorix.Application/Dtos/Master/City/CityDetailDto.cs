using Norrorix.Application.Dtos.Master.Province;

namespace Norrorix.Application.Dtos.Master.City;

/// <summary>
/// A city with its whole province and that province's country, both created here so that
/// readers can fill them in.
/// </summary>
public class CityDetailDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
    public ProvinceDetailDto Province { get; set; } = new();
}
