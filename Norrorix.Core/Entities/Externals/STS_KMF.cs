namespace Norrorix.Core.Entities.Externals;

/// <summary>
/// A key record of the STS module with id Modular_id.
/// </summary>
public class STS_KMF
{
    public int k_id { get; set; }
    public string kmfStr { get; set; } = string.Empty;
    public int Modular_id { get; set; }
}
