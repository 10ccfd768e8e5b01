namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// A province of the country with code CountryCode. An Id of 0 lets the database choose one.
/// </summary>
public class Province
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public string CountryCode { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public string ModifiedBy { get; set; } = string.Empty;
}
