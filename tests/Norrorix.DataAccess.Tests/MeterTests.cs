/*
 * Tests the meter class, meter and STS module repositories. Rows are inserted with raw SQL through
 * TestHost.SqlAsync and read back through the repositories. Fixed created and modified timestamps
 * let the audit columns be compared exactly. A meter read maps stored integers onto enums, and a
 * module read gathers its key records into one object.
 */
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Enums;
using Norrorix.Core.Enums.External;
using Norrorix.Core.Interfaces.Externals;

namespace Norrorix.DataAccess.Tests;

public class MeterTests
{
    /// <summary>
    /// Fixed UTC audit timestamps that inserted rows carry and reads must return unchanged.
    /// </summary>
    private static readonly DateTime Created = new(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
    private static readonly DateTime Modified = new(2024, 4, 6, 11, 30, 0, DateTimeKind.Utc);

    /// <summary>
    /// Inserts a class with fixed audit values and returns the generated id from RETURNING; the
    /// scalar arrives as an object, hence Convert.ToInt32.
    /// </summary>
    private static async Task<int> NewMeterClassAsync(string name, string unit) => Convert.ToInt32(await TestHost.SqlAsync(
        "INSERT INTO master.meter_class (meter_class_name, meter_class_unit, created_by, created_datetime, modified_by, modified_datetime) VALUES ($1, $2, 'tester', $3, 'editor', $4) RETURNING meter_class_id",
        name, unit, Created, Modified));

    /// <summary>
    /// Inserts one module row, then one sts_kmf row per key linked to it; with no keys the module
    /// has no key records.
    /// </summary>
    private static async Task<int> NewModuleAsync(int sgc, params string[] keys)
    {
        var id = Convert.ToInt32(await TestHost.SqlAsync(
            "INSERT INTO master.sts_modular (modular_number, modular_str, modular_port_name, sgc) VALUES ($1, $2, $3, $4) RETURNING modular_id",
            987654, "module " + sgc, "/dev/ttyS1", sgc));
        foreach (var key in keys)
            await TestHost.SqlAsync("INSERT INTO master.sts_kmf (modular_id, kmf_str) VALUES ($1, $2)", id, key);
        return id;
    }

    [Fact]
    public async Task MeterClassesAreListedFoundWithAuditAndChecked()
    {
        using var scope = TestHost.Scope();
        var classes = scope.Get<IMeterClassRepository>();
        var token = TestHost.Unique("class");
        var energy = await NewMeterClassAsync(token, "kWh");
        var water = await NewMeterClassAsync(token + "w", "m3");

        // Classes are picked by the token prefix and expected in insert order, energy then water.
        var listed = (await classes.GetAllAsync()).Where(c => c.Name.StartsWith(token)).ToList();
        Assert.Equal([(energy, token, "kWh"), (water, token + "w", "m3")], listed.Select(c => (c.Id, c.Name, c.Unit)));

        var found = await classes.GetByIdAsync(energy);
        Assert.Equal((energy, token, "kWh", "tester", Created, "editor", Modified),
            (found.Id, found.Name, found.Unit, found.CreatedBy, found.CreatedDate, found.ModifiedBy, found.ModifiedDate));
        Assert.Null(await classes.GetByIdAsync(-1));
        Assert.True(await classes.CheckIdExistsAsync(water));
        Assert.False(await classes.CheckIdExistsAsync(-1));
        // Zero is not a valid class id either.
        Assert.False(await classes.CheckIdExistsAsync(0));
    }

    [Fact]
    public async Task MeterIsFoundByNumberWithEveryField()
    {
        using var scope = TestHost.Scope();
        var meters = scope.Get<IMeterRepository>();
        var classId = await NewMeterClassAsync(TestHost.Unique("class"), "kWh");
        var number = TestHost.Unique("M");
        await TestHost.SqlAsync(
            "INSERT INTO master.meter (meter_no, type, meter_class_id, model, krn, mno, mno_no_check, sgc, used_sgc, used_voltage_ampere, ti, status, tag, location, description, created_by, created_datetime, modified_by, modified_datetime) " +
            "VALUES ($1, 2, $2, 'X100', 1, '07', 9876543210, '600727', '600728', 63.5, 1, 3, 'blue', 'Block A', 'lobby meter', 'tester', $3, 'editor', $4)",
            number, classId, Created, Modified);

        var meter = await meters.GetMeterByNo(number);

        Assert.NotNull(meter);
        // Type and status are the stored numbers cast to their enums, while SubClass is the class
        // id minus one; a class id of 5 would give sub-class 4.
        Assert.Equal(((EnumMeterType)2, (EnumMeterSubClass)(classId - 1), (EnumMeterStatus)3), (meter.Type, meter.SubClass, meter.Status));
        // mno_no_check is read as a long and used_voltage_ampere lands in UsageAmperage.
        Assert.Equal(("X100", 1, "07", 9876543210L, "600727", "600728", 63.5, 1), (meter.Model, meter.KRN, meter.MNO, meter.MNONoCheck, meter.SGC, meter.UsedSGC, meter.UsageAmperage, meter.TI));
        Assert.Equal(("blue", "Block A", "lobby meter"), (meter.Tag, meter.Location, meter.Description));
        Assert.Equal(("tester", Created, "editor", Modified), (meter.CreatedBy, meter.CreatedDate, meter.ModifiedBy, meter.ModifiedDate));
        Assert.True(meter.Id > 0);
        Assert.Null(await meters.GetMeterByNo(TestHost.Unique("none")));
    }

    [Fact]
    public async Task StsModuleComesBackOnceWithAllItsKeyRecords()
    {
        using var scope = TestHost.Scope();
        var modules = scope.Get<ISTS_ModularRepository>();
        // A random SGC of at least 1,000,000 keeps sgc - 1 positive for the second module.
        var sgc = Random.Shared.Next(1_000_000, int.MaxValue);
        var id = await NewModuleAsync(sgc, "key one", "key two");
        var bareSgc = sgc - 1;
        var bare = await NewModuleAsync(bareSgc);

        var module = await modules.GetSTSModularBySGC(sgc.ToString());
        Assert.Equal((id, 987654, "module " + sgc, "/dev/ttyS1"), (module.Id, module.Number, module.ModularStr, module.PortName));
        // The module comes back once with both key records in insert order, each pointing at the
        // module.
        Assert.Equal([("key one", id), ("key two", id)], module.KMFS.Select(k => (k.kmfStr, k.Modular_id)));
        // Key ids are generated and rise with insert order.
        Assert.True(module.KMFS[0].k_id > 0 && module.KMFS[0].k_id < module.KMFS[1].k_id);

        var withoutKeys = await modules.GetSTSModularBySGC(bareSgc.ToString());
        Assert.Equal(bare, withoutKeys.Id);
        Assert.Empty(withoutKeys.KMFS);

        // An unknown SGC gives an empty module with zero ids and an empty string, not null.
        var unknown = await modules.GetSTSModularBySGC("0");
        Assert.Equal((0, 0, ""), (unknown.Id, unknown.Number, unknown.ModularStr));
        Assert.Empty(unknown.KMFS);

        // The existence check takes the SGC as a number, while the read above takes it as a
        // string.
        Assert.True(await modules.CheckSTSModularExists(sgc));
        Assert.False(await modules.CheckSTSModularExists(0));
    }
}
