namespace Norrorix.Core.Entities.Masters;

/// <summary>
/// A price with its base amount and fees.
/// </summary>
public class Price
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public decimal BasePrice { get; set; }
    public decimal Adminfee { get; set; }
    public decimal OtherFee { get; set; }
    public string? Remark { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string ModifiedBy { get; set; } = string.Empty;
}
