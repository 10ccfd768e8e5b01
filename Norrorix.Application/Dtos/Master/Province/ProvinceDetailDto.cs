namespace Norrorix.Application.Dtos.Master.Province;

/// <summary>
/// A province with its whole country, which is created here so that readers can fill it in.
/// </summary>
public class ProvinceDetailDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
    public Core.Entities.Masters.Country Country { get; set; } = new();
}
