/*
 * Declares terminal reads and writes over Guid ids; the list and detail results are TerminalDto
 * subtypes that add no fields.
 */
using Norrorix.Application.Dtos.Master.Terminal;
using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Browses, finds and maintains terminals.
/// </summary>
public interface ITerminalRepository
{
    Task<List<TerminalListDto>> GetAllAsync();
    Task<IEnumerable<TerminalListDto>> GetPagedAsync(int page, int pageSize, string sortBy, string sortDir, Guid? id, string? name, bool? status);
    Task<int> GetCountAsync(Guid? id, string? name, bool? status);
    Task<TerminalDetailDto?> GetByIdAsync(Guid id);
    Task<bool> CheckIdExistsAsync(Guid id);
    Task<bool> CheckNameExistsAsync(string name);
    /// <summary>
    /// Unlike the other lookups, this list is declared nullable, so callers must handle null as
    /// well as an empty list.
    /// </summary>
    Task<List<TerminalLookupDto>?> GetLookupItemsAsync(bool status);
    Task<int> InsertAsync(Terminal data, Guid clientId);
    Task<int> UpdateAsync(Terminal data, Guid clientId);
    Task<int> DeleteAsync(Terminal data, Guid clientId);
}
