/*
 * Declares outlet reads and writes over Guid ids: lists as OutletListDto, one outlet as
 * OutletDetailDto with its terminal area nested, pick-list entries as OutletLookupDto, and writes
 * that take the Outlet entity and a client id.
 */
using Norrorix.Application.Dtos.Master.Outlet;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains outlets.
/// </summary>
public interface IOutletRepository
{
    Task<List<OutletListDto>> GetAllAsync();
    Task<IEnumerable<OutletListDto>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir, Guid? id, string name, string floor, string unitNo, bool? status, string remark, Guid? terminalAreaId, string terminalAreaName);
    /// <summary>
    /// Takes the same filters as GetPagedAsync, minus paging and sort.
    /// </summary>
    Task<int> GetCountAsync(Guid? id, string name, string floor, string unitNo, bool? status, string remark, Guid? terminalAreaId, string terminalAreaName);
    Task<OutletDetailDto> GetByIdAsync(Guid id);
    Task<bool> CheckIdExistsAsync(Guid id);
    Task<List<OutletLookupDto>> GetLookupItemsAsync(bool status, Guid? outletId = null);
    Task<int> InsertAsync(Outlet data, Guid clientId);
    Task<int> UpdateAsync(Outlet data, Guid clientId);
    Task<int> DeleteAsync(Outlet data, Guid clientId);
}
