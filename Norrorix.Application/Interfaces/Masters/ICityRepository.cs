/*
 * Declares city reads and writes: lists come as CityListDto with the province flattened to its id
 * and name, and one city comes as CityDetailDto with its province nested.
 */
using Norrorix.Application.Dtos.Master.City;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains cities.
/// </summary>
public interface ICityRepository
{
    Task<List<CityListDto>> GetAllAsync();
    Task<IEnumerable<CityListDto>> GetPagedAsync(int page, int pageSize, string? sortBy, string? sortDir, int? id, string? name, bool? status, int? provinceId, string? provinceName);
    /// <summary>
    /// Takes the same filters as GetPagedAsync, minus paging and sort.
    /// </summary>
    Task<int> GetCountAsync(int? id, string? name, bool? status, int? provinceId, string? provinceName);
    Task<CityDetailDto?> GetByIdAsync(int cityId);
    Task<bool> CheckIdExistsAsync(int cityId);
    Task<List<CityLookupDto>> GetLookupItemsAsync(bool status, int? provinceId = null);
    Task<int> InsertAsync(City data, Guid clientId);
    Task<int> UpdateAsync(City data, Guid clientId);
    Task<int> DeleteAsync(City data, Guid clientId);
}
