using Norrorix.Core.Entities.Masters;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Lists and finds meter classes.
/// </summary>
public interface IMeterClassRepository
{
    Task<List<MeterSubClass>> GetAllAsync();
    Task<bool> CheckIdExistsAsync(int meter_class_id);
    Task<MeterSubClass> GetByIdAsync(int meter_class_id);
}
