/*
 * Declares province reads and writes: lists come as ProvinceListDto with the country code and name
 * flattened in, and one province comes as ProvinceDetailDto with the Country entity nested.
 */
using Norrorix.Application.Dtos.Master.Province;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains provinces.
/// </summary>
public interface IProvinceRepository
{
    Task<List<ProvinceListDto>> GetAllAsync();
    Task<IEnumerable<ProvinceListDto>> GetPagedAsync(int page, int pageSize, string? sortBy, string? sortDir, int? id, string? name, bool? status, string? countryCode, string? countryName);
    Task<int> GetCountAsync(int? id, string? name, bool? status, string? countryCode, string? countryName);
    Task<List<ProvinceListDto>> GetlFilters(bool isActive, int? id, string name, string createdBy, string createdDatetime, string modifiedBy, string modifiedDatetime);
    Task<ProvinceDetailDto?> GetByIdAsync(int provinceId);
    Task<bool> CheckIdExistsAsync(int provinceId);
    /// <summary>
    /// The example program gets a new province's id by calling Single() on this list, filtered by
    /// the code of a country it has just created.
    /// </summary>
    Task<List<ProvinceLookupDto>> GetLookupItemsAsync(bool status, string? countrycode = null);
    Task<int> InsertAsync(Province data, Guid clientId);
    Task<int> UpdateAsync(Province data, Guid clientId);
    Task<int> DeleteAsync(Province data, Guid clientId);
}
