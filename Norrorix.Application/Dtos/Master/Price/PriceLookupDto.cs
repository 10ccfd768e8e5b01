namespace Norrorix.Application.Dtos.Master.Price;

/// <summary>
/// A price as a pick-list entry, with its amounts.
/// </summary>
public class PriceLookupDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal BasePrice { get; set; }
    public decimal AdminFee { get; set; }
    public decimal OtherFee { get; set; }
}
