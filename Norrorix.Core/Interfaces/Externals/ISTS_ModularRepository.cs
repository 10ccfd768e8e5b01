using Norrorix.Core.Entities.Externals;

namespace Norrorix.Core.Interfaces.Externals;

/// <summary>
/// Reads STS modules by their group code.
/// </summary>
public interface ISTS_ModularRepository
{
    Task<STS_Modular> GetSTSModularBySGC(string sgc);
    Task<bool> CheckSTSModularExists(int sgc);
}
