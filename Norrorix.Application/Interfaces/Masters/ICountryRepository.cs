/*
 * Declares country reads and writes keyed by the string Code, not a numeric id; lists and single
 * reads return the Country entity itself, and only lookups use a DTO.
 */
using Norrorix.Application.Dtos.Master.Country;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains countries.
/// </summary>
public interface ICountryRepository
{
    Task<List<Country>> GetAllAsync();
    Task<IEnumerable<Country>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir, string code, string name);
    Task<int> GetCountAsync(string code, string name);
    Task<List<Country>> GetlFilters(bool isActive, string code, string name, string createdBy, string createdDatetime, string modifiedBy, string modifiedDatetime);
    Task<List<CountryLookupDto>> GetLookupItemsAsync(bool status);
    /// <summary>
    /// Declared non-nullable, so the signature alone does not say what an unknown code gives.
    /// </summary>
    Task<Country> GetByCodeAsync(string countryCode);
    Task<bool> CheckCodeExistsAsync(string countryCode);
    Task<int> InsertAsync(Country data, Guid clientId);
    Task<int> UpdateAsync(Country data, Guid clientId);
    Task<int> DeleteAsync(Country data, Guid clientId);
}
