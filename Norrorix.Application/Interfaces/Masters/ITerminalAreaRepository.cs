/*
 * Declares terminal-area reads and writes over Guid ids: lists as TerminalAreaListDto, which adds
 * the terminal's name to TerminalAreaDto, and one area as TerminalAreaDetailDto with the whole
 * terminal nested.
 */
using Norrorix.Application.Dtos.Master.Area;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains terminal areas.
/// </summary>
public interface ITerminalAreaRepository
{
    Task<List<TerminalAreaListDto>> GetAllAsync();
    Task<IEnumerable<TerminalAreaListDto>> GetPagedAsync(int page, int pageSize, string? sortBy, string? sortDir, Guid? id, string? name, bool? status, string? remark, Guid? terminalId, string? terminalName);
    /// <summary>
    /// Takes the same filters as GetPagedAsync, minus paging and sort.
    /// </summary>
    Task<int> GetCountAsync(Guid? id, string? name, bool? status, string? remark, Guid? TerminalId, string? terminalName);
    Task<TerminalAreaDetailDto?> GetByIdAsync(Guid id);
    Task<bool> CheckIdExistsAsync(Guid id);
    Task<List<TerminalAreaLookupDto>> GetLookupItemsAsync(bool status, Guid? terminalId = null);
    /// <summary>
    /// Writes take the TerminalArea entity and a client id.
    /// </summary>
    Task<int> InsertAsync(TerminalArea data, Guid clientId);
    Task<int> UpdateAsync(TerminalArea data, Guid clientId);
    Task<int> DeleteAsync(TerminalArea data, Guid clientId);
}
