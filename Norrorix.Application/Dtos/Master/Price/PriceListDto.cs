namespace Norrorix.Application.Dtos.Master.Price;

/// <summary>
/// A price in a list, with its base amount and fees.
/// </summary>
public class PriceListDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool Status { get; set; }
    public decimal BasePrice { get; set; }
    public decimal AdminFee { get; set; }
    public decimal OtherFee { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public string ModifiedBy { get; set; } = string.Empty;
    public DateTime ModifiedDate { get; set; }
}
