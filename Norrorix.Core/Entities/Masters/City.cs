namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// A city of the province with id ProvinceId. An Id of 0 lets the database choose one.
/// </summary>
public class City
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public int ProvinceId { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string ModifiedBy { get; set; } = string.Empty;
}
