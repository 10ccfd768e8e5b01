namespace Norrorix.Core.Entities.Externals;

/// <summary>
/// An STS hardware module with its key records.
/// </summary>
public class STS_Modular
{
    public int Id { get; set; }
    public int Number { get; set; }
    public string ModularStr { get; set; } = string.Empty;
    public string PortName { get; set; } = string.Empty;
    public List<STS_KMF> KMFS { get; set; } = new();
}
