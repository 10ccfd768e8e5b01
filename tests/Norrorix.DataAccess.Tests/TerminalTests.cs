/*
 * Integration tests that run the terminal, terminal area, outlet and price repositories against a
 * PostgreSQL database, each resolved from a dependency injection scope. Each test draws a random
 * token and puts it in every name it inserts, so searching or filtering by that token isolates its
 * own rows from any others already in the database. The insert helpers build an entity with a
 * fresh id, assert that exactly one row was written and return that id. Parents must be inserted
 * before children: a terminal before its areas and an area before its outlets, since inserting a
 * child that points at a missing parent raises a foreign key violation.
 */
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Npgsql;

namespace Norrorix.DataAccess.Tests;

public class TerminalTests
{
    /// <summary>
    /// Sorts ids by their lowercase hyphenated text with ordinal comparison. This gives the
    /// ascending id order that several paging calls are expected to return when the sort arguments
    /// they pass don't produce a different order.
    /// </summary>
    private static IEnumerable<Guid> InUuidOrder(IEnumerable<Guid> ids) => ids.OrderBy(id => id.ToString(), StringComparer.Ordinal);

    /// <summary>
    /// Inserts a terminal and returns the id set on the client, so the test relies on the
    /// repository storing the given id. CreatedBy is always "tester", which later assertions
    /// compare against; Guid.Empty is passed as the second insert argument throughout.
    /// </summary>
    private static async Task<Guid> NewTerminalAsync(ITerminalRepository terminals, string name, bool status = true, string? remark = null)
    {
        var terminal = new Terminal { Id = Guid.NewGuid(), Name = name, Status = status, Remark = remark, CreatedBy = "tester" };
        // The insert result must be exactly one affected row; any other count fails the test at
        // the point of creation.
        Assert.Equal(1, await terminals.InsertAsync(terminal, Guid.Empty));
        return terminal.Id;
    }

    /// <summary>
    /// Same pattern for an area; terminalId must name an inserted terminal, or the insert throws
    /// the foreign key error checked further down.
    /// </summary>
    private static async Task<Guid> NewAreaAsync(ITerminalAreaRepository areas, Guid terminalId, string name, bool status = true, string? remark = null)
    {
        var area = new TerminalArea { Id = Guid.NewGuid(), TerminalId = terminalId, Name = name, Status = status, Remark = remark, CreatedBy = "tester" };
        Assert.Equal(1, await areas.InsertAsync(area, Guid.Empty));
        return area.Id;
    }

    /// <summary>
    /// Same pattern for an outlet; areaId must name an inserted area, and floor, unit number and
    /// remark default to null.
    /// </summary>
    private static async Task<Guid> NewOutletAsync(IOutletRepository outlets, Guid areaId, string name, bool status = true, string? floor = null, string? unitNo = null, string? remark = null)
    {
        var outlet = new Outlet { Id = Guid.NewGuid(), TerminalAreaId = areaId, Name = name, Floor = floor, UnitNo = unitNo, Status = status, Remark = remark, CreatedBy = "tester" };
        Assert.Equal(1, await outlets.InsertAsync(outlet, Guid.Empty));
        return outlet.Id;
    }

    private static async Task<Guid> NewPriceAsync(IPriceRepository prices, string name, bool status = true)
    {
        // Every price gets the fixed amounts 10.5, 1.25 and 0.75 and the remark "per kWh", and
        // later tests assert these exact values. The entity writes the admin fee as Adminfee,
        // while rows read back expose it as AdminFee.
        var price = new Price { Id = Guid.NewGuid(), Name = name, Status = status, BasePrice = 10.5m, Adminfee = 1.25m, OtherFee = 0.75m, Remark = "per kWh", CreatedBy = "tester" };
        Assert.Equal(1, await prices.InsertAsync(price, Guid.Empty));
        return price.Id;
    }

    [Fact]
    public async Task TerminalsAreListedPagedAndCounted()
    {
        using var scope = TestHost.Scope();
        var terminals = scope.Get<ITerminalRepository>();
        // Unique("") yields the first 12 characters of a Guid in "N" format, all lowercase hex, so
        // calling ToUpper on it later is a real test of case-insensitive matching.
        var token = TestHost.Unique("");
        Guid[] ids = [await NewTerminalAsync(terminals, $"Gate A {token}", remark: "east"), await NewTerminalAsync(terminals, $"Gate B {token}"), await NewTerminalAsync(terminals, $"Gate C {token}", status: false)];

        // GetAllAsync returns every terminal in the table, so the row is picked out by id. A
        // terminal that was never modified is expected to come back with ModifiedBy as "" rather
        // than null.
        var listed = (await terminals.GetAllAsync()).Single(t => t.Id == ids[0]);
        Assert.Equal(($"Gate A {token}", true, "tester", ""), (listed.Name, listed.Status, listed.CreatedBy, listed.ModifiedBy));

        // The sort key "NAME" in capitals must be accepted, and "%" in the search text must act as
        // a wildcard over the space in "Gate C …" with matching that ignores case. Descending by
        // name gives C, B, A, so page 1 of size 2 is [C, B].
        Assert.Equal([ids[2], ids[1]], (await terminals.GetPagedAsync(1, 2, "NAME", "desc", null, "gate%" + token.ToUpper(), null)).Select(t => t.Id));
        // Page 2 of size 2 holds only the third row, Gate A, which is also the only terminal with
        // a remark.
        var last = (await terminals.GetPagedAsync(2, 2, "name", "desc", null, token, null)).Single();
        Assert.Equal((ids[0], "east"), (last.Id, last.Remark));
        // Only one of the three rows has a remark, yet the expected result for sort "remark" with
        // direction "up" is plain ascending id order.
        Assert.Equal(InUuidOrder(ids), (await terminals.GetPagedAsync(1, 10, "remark", "up", null, token, null)).Select(t => t.Id));
        // Counting by token counts all three terminals; passing true for status leaves two because
        // Gate C was inserted inactive.
        Assert.Equal(3, await terminals.GetCountAsync(null, token, null));
        Assert.Equal(2, await terminals.GetCountAsync(null, token, true));
        // A non-null first argument narrows the count to that single id, on top of the token and
        // status filters.
        Assert.Equal(1, await terminals.GetCountAsync(ids[1], token, true));
        // Null sort column and null direction must not throw, and the id filter still narrows the
        // page to one row.
        Assert.Single(await terminals.GetPagedAsync(1, 10, null!, null!, ids[1], " ", null));
    }

    [Fact]
    public async Task TerminalIsFoundCheckedByIdAndNameAndLookedUp()
    {
        using var scope = TestHost.Scope();
        var terminals = scope.Get<ITerminalRepository>();
        var token = TestHost.Unique("");
        var plain = await NewTerminalAsync(terminals, $"Gate A {token}");
        var remarked = await NewTerminalAsync(terminals, $"Gate B {token}", status: false, remark: "closed");

        var found = await terminals.GetByIdAsync(plain);
        // The remark was inserted as null and must come back as null, not as an empty string.
        Assert.Equal((plain, $"Gate A {token}", true, null, "tester"), (found!.Id, found.Name, found.Status, found.Remark, found.CreatedBy));
        Assert.Equal("closed", (await terminals.GetByIdAsync(remarked))!.Remark);
        Assert.Null(await terminals.GetByIdAsync(Guid.NewGuid()));
        Assert.True(await terminals.CheckIdExistsAsync(plain));
        Assert.False(await terminals.CheckIdExistsAsync(Guid.NewGuid()));
        // Name checks ignore case: the stored name "Gate A …" is found when written as "GATE a …"
        // with the token in capitals.
        Assert.True(await terminals.CheckNameExistsAsync($"GATE a {token.ToUpper()}"));
        // A name that differs from every stored one returns false, even though it shares the
        // leading word and the token.
        Assert.False(await terminals.CheckNameExistsAsync($"Gate {token}"));

        // Lookup items are split by status: true returns only active terminals and false only
        // inactive ones. Filtering by token drops rows that are not this test's own.
        Assert.Equal([plain], (await terminals.GetLookupItemsAsync(true))!.Where(t => t.Name.Contains(token)).Select(t => t.Id));
        Assert.Equal([remarked], (await terminals.GetLookupItemsAsync(false))!.Where(t => t.Name.Contains(token)).Select(t => t.Id));
    }

    [Fact]
    public async Task TerminalIsCreatedUpdatedAndDeleted()
    {
        using var scope = TestHost.Scope();
        var terminals = scope.Get<ITerminalRepository>();
        var token = TestHost.Unique("");
        var id = await NewTerminalAsync(terminals, $"Gate {token}", remark: "old");

        // The update sets the remark to "" and takes ModifiedBy from the entity. The read-back
        // below expects a null remark, so an empty remark is stored as null.
        Assert.Equal(1, await terminals.UpdateAsync(new Terminal { Id = id, Name = $"Dock {token}", Status = false, Remark = "", ModifiedBy = "editor" }, Guid.Empty));
        var updated = await terminals.GetByIdAsync(id);
        Assert.Equal(($"Dock {token}", false, null, "editor"), (updated!.Name, updated.Status, updated.Remark, updated.ModifiedBy));

        // Delete needs only the Id on the entity; afterwards CheckIdExistsAsync reports the
        // terminal as gone.
        Assert.Equal(1, await terminals.DeleteAsync(new Terminal { Id = id }, Guid.Empty));
        Assert.False(await terminals.CheckIdExistsAsync(id));
    }

    [Fact]
    public async Task TerminalAreasAreListedPagedAndCountedByEveryFilter()
    {
        using var scope = TestHost.Scope();
        var areas = scope.Get<ITerminalAreaRepository>();
        var terminals = scope.Get<ITerminalRepository>();
        var token = TestHost.Unique("");
        var north = await NewTerminalAsync(terminals, $"North {token}");
        var south = await NewTerminalAsync(terminals, $"South {token}");
        // Three areas sit under North, with Hall B inactive, and one under South. Halls A and D
        // both have remarks containing "food", which the remark filters rely on.
        Guid[] ids =
        [
            await NewAreaAsync(areas, north, $"Hall A {token}", remark: "food court"),
            await NewAreaAsync(areas, north, $"Hall B {token}", status: false),
            await NewAreaAsync(areas, north, $"Hall C {token}"),
            await NewAreaAsync(areas, south, $"Hall D {token}", remark: "food stalls"),
        ];

        // Listed areas carry their terminal's id and name alongside their own fields.
        var listed = (await areas.GetAllAsync()).Single(a => a.Id == ids[0]);
        Assert.Equal(($"Hall A {token}", "food court", north, $"North {token}", "tester"), (listed.Name, listed.Remark, listed.TerminalId, listed.TerminalName, listed.CreatedBy));

        // Restricted to North and sorted by name with the direction in capitals "DESC", page 1 of
        // size 2 holds C and B, and page 2 holds A.
        Assert.Equal([ids[2], ids[1]], (await areas.GetPagedAsync(1, 2, "name", "DESC", null, token, null, null, north, null)).Select(a => a.Id));
        Assert.Equal([ids[0]], (await areas.GetPagedAsync(2, 2, "name", "DESC", null, token, null, null, north, null)).Select(a => a.Id));
        // Guid.Empty for the terminal id and a blank terminal name apply no filter, so all four
        // areas are returned. Although statuses differ, the expected order for "is_active"
        // ascending is plain id order.
        Assert.Equal(InUuidOrder(ids), (await areas.GetPagedAsync(1, 10, "is_active", "asc", null, token, null, null, Guid.Empty, " ")).Select(a => a.Id));
        // Active status, remark "FOOD" and terminal name "south" match without regard to case.
        // Only Hall D satisfies all three, because Hall A is under North.
        Assert.Equal([ids[3]], (await areas.GetPagedAsync(1, 10, "terminal_name", "asc", null, token, true, "FOOD", null, "south")).Select(a => a.Id));
        Assert.Equal(4, await areas.GetCountAsync(null, token, null, null, Guid.Empty, null));
        // The terminal name filter also matches the full name written in capitals, which selects
        // the three North areas.
        Assert.Equal(3, await areas.GetCountAsync(null, token, null, null, null, "NORTH " + token));
        // Active areas under North are Hall A and Hall C, so two; Hall B is inactive.
        Assert.Equal(2, await areas.GetCountAsync(null, token, true, null, north, null));
        Assert.Equal(2, await areas.GetCountAsync(null, token, null, "food", null, null));
        // Filters combine: Hall D's id with the North terminal filter matches nothing, because
        // Hall D belongs to South.
        Assert.Equal(0, await areas.GetCountAsync(ids[3], null, null, null, north, null));
    }

    [Fact]
    public async Task TerminalAreaIsFoundWithItsTerminalCheckedAndLookedUp()
    {
        using var scope = TestHost.Scope();
        var areas = scope.Get<ITerminalAreaRepository>();
        var terminals = scope.Get<ITerminalRepository>();
        var token = TestHost.Unique("");
        var terminal = await NewTerminalAsync(terminals, $"North {token}", status: false, remark: "night only");
        var other = await NewTerminalAsync(terminals, $"South {token}");
        var active = await NewAreaAsync(areas, terminal, $"Hall A {token}", remark: "food");
        var inactive = await NewAreaAsync(areas, terminal, $"Hall B {token}", status: false);
        var elsewhere = await NewAreaAsync(areas, other, $"Hall C {token}");

        var found = await areas.GetByIdAsync(active);
        Assert.Equal((active, $"Hall A {token}", true, "food", "tester"), (found!.Id, found.Name, found.Status, found.Remark, found.CreatedBy));
        // GetByIdAsync fills in the parent Terminal with its own name, status, remark and creator,
        // not just its id.
        Assert.Equal((terminal, $"North {token}", false, "night only", "tester"), (found.Terminal!.Id, found.Terminal.Name, found.Terminal.Status, found.Terminal.Remark, found.Terminal.CreatedBy));
        Assert.Null(await areas.GetByIdAsync(Guid.NewGuid()));
        Assert.True(await areas.CheckIdExistsAsync(inactive));
        Assert.False(await areas.CheckIdExistsAsync(Guid.NewGuid()));

        // With a terminal id, lookups return that terminal's areas of the given status only.
        Assert.Equal([active], (await areas.GetLookupItemsAsync(true, terminal)).Select(a => a.Id));
        Assert.Equal([inactive], (await areas.GetLookupItemsAsync(false, terminal)).Select(a => a.Id));
        // Without a terminal id, active areas from both terminals come back, and the expected
        // sequence also fixes their order: Hall A, then Hall C.
        Assert.Equal([active, elsewhere], (await areas.GetLookupItemsAsync(true)).Where(a => a.Name.Contains(token)).Select(a => a.Id));
    }

    [Fact]
    public async Task TerminalAreaIsCreatedUpdatedAndDeletedAndAMissingTerminalLeavesNothing()
    {
        using var scope = TestHost.Scope();
        var areas = scope.Get<ITerminalAreaRepository>();
        var token = TestHost.Unique("");
        var terminal = await NewTerminalAsync(scope.Get<ITerminalRepository>(), $"North {token}");
        var id = await NewAreaAsync(areas, terminal, $"Hall {token}");

        var orphan = Guid.NewGuid();
        // An area pointing at a random terminal id is rejected by the database with SQL state
        // 23503 (foreign key violation), and the assertion below shows that no row was left
        // behind.
        var error = await Assert.ThrowsAsync<PostgresException>(() => areas.InsertAsync(new TerminalArea { Id = orphan, TerminalId = Guid.NewGuid(), Name = "Orphan" }, Guid.Empty));
        Assert.Equal(PostgresErrorCodes.ForeignKeyViolation, error.SqlState);
        Assert.False(await areas.CheckIdExistsAsync(orphan));

        // The update entity leaves TerminalId at its default, yet the read-back still shows the
        // original terminal. The update therefore does not change the area's terminal link.
        Assert.Equal(1, await areas.UpdateAsync(new TerminalArea { Id = id, Name = $"Lounge {token}", Status = false, Remark = "vip", ModifiedBy = "editor" }, Guid.Empty));
        var updated = await areas.GetByIdAsync(id);
        Assert.Equal(($"Lounge {token}", false, "vip", "editor", terminal), (updated!.Name, updated.Status, updated.Remark, updated.ModifiedBy, updated.Terminal!.Id));

        Assert.Equal(1, await areas.DeleteAsync(new TerminalArea { Id = id }, Guid.Empty));
        Assert.False(await areas.CheckIdExistsAsync(id));
    }

    [Fact]
    public async Task OutletsAreListedPagedAndCountedByEveryFilter()
    {
        using var scope = TestHost.Scope();
        var outlets = scope.Get<IOutletRepository>();
        var areas = scope.Get<ITerminalAreaRepository>();
        var token = TestHost.Unique("");
        var terminal = await NewTerminalAsync(scope.Get<ITerminalRepository>(), $"North {token}");
        var hall = await NewAreaAsync(areas, terminal, $"Hall {token}");
        var lounge = await NewAreaAsync(areas, terminal, $"Lounge {token}");
        // Hall has three outlets, with Shop C inactive, and Lounge has one. Floors, unit numbers
        // and the shared "corner" remark drive the count filters below.
        Guid[] ids =
        [
            await NewOutletAsync(outlets, hall, $"Shop A {token}", floor: "G", unitNo: "G-01", remark: "corner"),
            await NewOutletAsync(outlets, hall, $"Shop B {token}", floor: "G", unitNo: "G-02"),
            await NewOutletAsync(outlets, hall, $"Shop C {token}", status: false, floor: "1", unitNo: "1-01"),
            await NewOutletAsync(outlets, lounge, $"Shop D {token}", floor: "1", unitNo: "1-02", remark: "corner"),
        ];

        // Listed outlets include their area's id and name.
        var listed = (await outlets.GetAllAsync()).Single(o => o.Id == ids[0]);
        Assert.Equal(($"Shop A {token}", "G", "G-01", true, "corner", hall, $"Hall {token}", "tester"),
            (listed.Name, listed.Floor, listed.UnitNo, listed.Status, listed.Remark, listed.TerminalAreaId, listed.TerminalAreaName, listed.CreatedBy));

        // Empty strings in the text filters apply no filter. Restricted to Hall and sorted by name
        // descending, page 1 is [C, B] and page 2 is [A].
        Assert.Equal([ids[2], ids[1]], (await outlets.GetPagedAsync(1, 2, "name", "desc", null, token, "", "", null, "", hall, "")).Select(o => o.Id));
        Assert.Equal([ids[0]], (await outlets.GetPagedAsync(2, 2, "name", "desc", null, token, "", "", null, "", hall, "")).Select(o => o.Id));
        // Blank text filters, an empty direction and Guid.Empty for the area leave all four
        // outlets, which are expected in ascending id order.
        Assert.Equal(InUuidOrder(ids), (await outlets.GetPagedAsync(1, 10, "is_active", "", null, token, " ", " ", null, " ", Guid.Empty, " ")).Select(o => o.Id));
        Assert.Equal(4, await outlets.GetCountAsync(null, token, "", "", null, "", Guid.Empty, ""));
        // Floor "g" matches "G" regardless of case, which selects Shops A and B.
        Assert.Equal(2, await outlets.GetCountAsync(null, token, "g", "", null, "", null, ""));
        // Unit number "1-0" matches C and D as a fragment; requiring active status leaves only D.
        Assert.Equal(1, await outlets.GetCountAsync(null, token, "", "1-0", true, "", null, ""));
        Assert.Equal(2, await outlets.GetCountAsync(null, token, "", "", null, "CORNER", null, ""));
        // The remark "corner" fits A and D, and the area name "lounge" narrows the result to D.
        Assert.Equal(1, await outlets.GetCountAsync(null, token, "", "", null, "corner", null, "lounge"));
        // Shop D's id combined with the Hall filter gives zero, because D belongs to Lounge.
        Assert.Equal(0, await outlets.GetCountAsync(ids[3], token, "", "", null, "", hall, ""));
    }

    [Fact]
    public async Task OutletIsFoundWithItsAreaCheckedAndLookedUp()
    {
        using var scope = TestHost.Scope();
        var outlets = scope.Get<IOutletRepository>();
        var token = TestHost.Unique("");
        var terminal = await NewTerminalAsync(scope.Get<ITerminalRepository>(), $"North {token}");
        var hall = await NewAreaAsync(scope.Get<ITerminalAreaRepository>(), terminal, $"Hall {token}", status: false, remark: "west");
        var active = await NewOutletAsync(outlets, hall, $"Shop A {token}", floor: "G", unitNo: "G-01", remark: "corner");
        var inactive = await NewOutletAsync(outlets, hall, $"Shop B {token}", status: false);

        var found = await outlets.GetByIdAsync(active);
        Assert.Equal((active, $"Shop A {token}", "G", "G-01", true, "corner", "tester"), (found.Id, found.Name, found.Floor, found.UnitNo, found.Status, found.Remark, found.CreatedBy));
        // The nested TerminalAreaDto carries the area's own status and remark, plus its
        // TerminalId.
        var area = found.TerminalAreaDto!;
        Assert.Equal((hall, terminal, $"Hall {token}", false, "west", "tester"), (area.Id, area.TerminalId, area.Name, area.Status, area.Remark, area.CreatedBy));
        Assert.Null(await outlets.GetByIdAsync(Guid.NewGuid()));
        Assert.True(await outlets.CheckIdExistsAsync(inactive));
        Assert.False(await outlets.CheckIdExistsAsync(Guid.NewGuid()));

        Assert.Equal([active], (await outlets.GetLookupItemsAsync(true)).Where(o => o.Name.Contains(token)).Select(o => o.Id));
        // The second lookup argument is an outlet id, and it is combined with the status: an
        // inactive outlet is returned for false, but not for true.
        Assert.Equal([inactive], (await outlets.GetLookupItemsAsync(false, inactive)).Select(o => o.Id));
        Assert.Empty(await outlets.GetLookupItemsAsync(true, inactive));
    }

    [Fact]
    public async Task OutletIsCreatedUpdatedAndDeletedAndAMissingAreaLeavesNothing()
    {
        using var scope = TestHost.Scope();
        var outlets = scope.Get<IOutletRepository>();
        var token = TestHost.Unique("");
        var terminal = await NewTerminalAsync(scope.Get<ITerminalRepository>(), $"North {token}");
        var hall = await NewAreaAsync(scope.Get<ITerminalAreaRepository>(), terminal, $"Hall {token}");
        var id = await NewOutletAsync(outlets, hall, $"Shop {token}");

        var orphan = Guid.NewGuid();
        // An outlet pointing at a random area id fails with the foreign key state, and the
        // assertion below shows that nothing was inserted.
        var error = await Assert.ThrowsAsync<PostgresException>(() => outlets.InsertAsync(new Outlet { Id = orphan, TerminalAreaId = Guid.NewGuid(), Name = "Orphan" }, Guid.Empty));
        Assert.Equal(PostgresErrorCodes.ForeignKeyViolation, error.SqlState);
        Assert.False(await outlets.CheckIdExistsAsync(orphan));

        // TerminalAreaId stays at its default in the change, and the read-back below expects the
        // outlet to remain in Hall.
        var change = new Outlet { Id = id, Name = $"Kiosk {token}", Floor = "2", UnitNo = "2-07", Status = false, Remark = "moved", ModifiedBy = "editor" };
        Assert.Equal(1, await outlets.UpdateAsync(change, Guid.Empty));
        var updated = await outlets.GetByIdAsync(id);
        Assert.Equal((change.Name, "2", "2-07", false, "moved", "editor", hall), (updated.Name, updated.Floor, updated.UnitNo, updated.Status, updated.Remark, updated.ModifiedBy, updated.TerminalAreaDto!.Id));

        Assert.Equal(1, await outlets.DeleteAsync(new Outlet { Id = id }, Guid.Empty));
        Assert.False(await outlets.CheckIdExistsAsync(id));
    }

    [Fact]
    public async Task PricesAreListedPagedAndCounted()
    {
        using var scope = TestHost.Scope();
        var prices = scope.Get<IPriceRepository>();
        var token = TestHost.Unique("");
        Guid[] ids = [await NewPriceAsync(prices, $"Tariff A {token}"), await NewPriceAsync(prices, $"Tariff B {token}"), await NewPriceAsync(prices, $"Tariff C {token}", status: false)];

        var listed = (await prices.GetAllAsync()).Single(p => p.Id == ids[0]);
        Assert.Equal(($"Tariff A {token}", true, 10.5m, 1.25m, 0.75m, "tester"), (listed.Name, listed.Status, listed.BasePrice, listed.AdminFee, listed.OtherFee, listed.CreatedBy));

        // The sort key "Name" in mixed case and the token in capitals must both work, giving C
        // then B on page 1.
        Assert.Equal([ids[2], ids[1]], (await prices.GetPagedAsync(1, 2, "Name", "desc", null, token.ToUpper(), null)).Select(p => p.Id));
        var last = (await prices.GetPagedAsync(2, 2, "name", "desc", null, token, null)).Single();
        Assert.Equal((ids[0], 1.25m), (last.Id, last.AdminFee));
        // All three prices share the base amount 10.5. With the direction "desc " (including a
        // trailing space), the expected result is ascending id order.
        Assert.Equal(InUuidOrder(ids), (await prices.GetPagedAsync(1, 10, "base_price", "desc ", null, token, null)).Select(p => p.Id));
        Assert.Equal(3, await prices.GetCountAsync(null, token, null));
        Assert.Equal(1, await prices.GetCountAsync(null, token, false));
        // The id filter narrows the count to Tariff B, which is active, so status true keeps it.
        Assert.Equal(1, await prices.GetCountAsync(ids[1], " ", true));
    }

    [Fact]
    public async Task PriceIsCreatedWithItsAmountsFoundCheckedLookedUpUpdatedAndDeleted()
    {
        using var scope = TestHost.Scope();
        var prices = scope.Get<IPriceRepository>();
        var token = TestHost.Unique("");
        var id = await NewPriceAsync(prices, $"Tariff {token}");
        var inactive = await NewPriceAsync(prices, $"Old tariff {token}", status: false);

        var found = await prices.GetByIdAsync(id);
        Assert.Equal((id, $"Tariff {token}", true, 10.5m, 1.25m, 0.75m, "per kWh", "tester"),
            (found.Id, found.Name, found.Status, found.BasePrice, found.AdminFee, found.OtherFee, found.Remark, found.CreatedBy));
        Assert.Null(await prices.GetByIdAsync(Guid.NewGuid()));
        Assert.True(await prices.CheckIdExistsAsync(id));
        Assert.False(await prices.CheckIdExistsAsync(Guid.NewGuid()));
        // Lookup items carry the three amounts as well as the id and name.
        var lookup = (await prices.GetLookupItemsAsync(true)).Single(p => p.Name.Contains(token));
        Assert.Equal((id, 10.5m, 1.25m, 0.75m), (lookup.Id, lookup.BasePrice, lookup.AdminFee, lookup.OtherFee));
        Assert.Equal([inactive], (await prices.GetLookupItemsAsync(false)).Where(p => p.Name.Contains(token)).Select(p => p.Id));

        // The update replaces all three amounts and the remark; the read-back below compares each
        // of them.
        Assert.Equal(1, await prices.UpdateAsync(new Price { Id = id, Name = $"New tariff {token}", Status = false, BasePrice = 12m, Adminfee = 2m, OtherFee = 0.5m, Remark = "per kVA", ModifiedBy = "editor" }, Guid.Empty));
        var updated = await prices.GetByIdAsync(id);
        Assert.Equal(($"New tariff {token}", false, "editor", 12m, 2m, 0.5m, "per kVA"),
            (updated.Name, updated.Status, updated.ModifiedBy, updated.BasePrice, updated.AdminFee, updated.OtherFee, updated.Remark));

        // Delete again needs only the Id, and the price then no longer exists by id.
        Assert.Equal(1, await prices.DeleteAsync(new Price { Id = id }, Guid.Empty));
        Assert.False(await prices.CheckIdExistsAsync(id));
    }
}
