using Norrorix.Application.Dtos.Master.Meter;

namespace Norrorix.Application.Interfaces.Masters;

/// <summary>
/// Finds meters by their number.
/// </summary>
public interface IMeterRepository
{
    Task<MeterDetailInternalDto?> GetMeterByNo(string meterNo);
}
