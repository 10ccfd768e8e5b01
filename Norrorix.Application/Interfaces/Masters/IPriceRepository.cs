/*
 * Declares price reads and writes over Guid ids; PriceDetailDto extends PriceListDto with the
 * remark, and PriceLookupDto carries the base price and both fees beside the name.
 */
using Norrorix.Application.Dtos.Master.Price;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains prices.
/// </summary>
public interface IPriceRepository
{
    Task<List<PriceListDto>> GetAllAsync();
    Task<IEnumerable<PriceListDto>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir, Guid? id, string name, bool? status);
    Task<int> GetCountAsync(Guid? id, string name, bool? status);
    Task<PriceDetailDto> GetByIdAsync(Guid id);
    Task<bool> CheckIdExistsAsync(Guid priceId);
    Task<List<PriceLookupDto>> GetLookupItemsAsync(bool status);
    /// <summary>
    /// The Price entity spells its admin fee Adminfee, while the DTOs use AdminFee.
    /// </summary>
    Task<int> InsertAsync(Price data, Guid clientId);
    Task<int> UpdateAsync(Price data, Guid clientId);
    Task<int> DeleteAsync(Price data, Guid clientId);
}
