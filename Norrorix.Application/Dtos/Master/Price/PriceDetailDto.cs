namespace Norrorix.Application.Dtos.Master.Price;

/// <summary>
/// One price, found by its id, with its remark.
/// </summary>
public class PriceDetailDto : PriceListDto
{
    public string Remark { get; set; } = string.Empty;
}
