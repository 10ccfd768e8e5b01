/*
 * Runs the country, province and city repositories against a live PostgreSQL database, each test
 * inside its own service scope from TestHost. Every test seeds its own rows tagged with a fresh
 * token, and assertions filter by that token, so rows left by other tests or runs do not disturb
 * them. Countries come first, provinces need an existing country code, and cities need an existing
 * province id. The helpers insert a row and then read its generated id back through a one-row
 * paged query on its name. The tests cover listing, paging, sorting, counting, filter methods,
 * lookups, nested reads, updates, deletes and the Postgres errors raised by duplicate keys and
 * missing parents.
 */
using System.Globalization;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Masters;
using Npgsql;

namespace Norrorix.DataAccess.Tests;

public class GeographyTests
{
    /// <summary>
    /// Formatted with the invariant culture so the month abbreviation does not depend on the
    /// machine's culture; the GetlFilters calls take this string as a date filter that rows created
    /// by the test are expected to match.
    /// </summary>
    private static readonly string Today = DateTime.Now.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Three countries whose codes run A, B, C and whose names run the other way, all sharing a
    /// token; the last is inactive.
    /// </summary>
    private static async Task<(string Token, string[] Codes)> NewCountriesAsync(ICountryRepository countries)
    {
        var token = TestHost.Unique("");
        // Codes sort A, B, C while the names Zeta, Eta, Beta sort the other way, so a result
        // ordered by name (C, B, A) can be told apart from one ordered by code.
        string[] codes = ["A" + token, "B" + token, "C" + token];
        string[] names = ["Zeta", "Eta", "Beta"];
        for (int i = 0; i < 3; i++)
            Assert.Equal(1, await countries.InsertAsync(new Country { Code = codes[i], Name = $"{names[i]} {token}", Status = i < 2, CreatedBy = "tester" }, Guid.Empty));
        return (token, codes);
    }

    private static async Task<int> NewProvinceAsync(IProvinceRepository provinces, string name, string countryCode, bool status = true)
    {
        Assert.Equal(1, await provinces.InsertAsync(new Province { Name = name, Status = status, CountryCode = countryCode, CreatedBy = "tester" }, Guid.Empty));
        // The sixth argument of GetPagedAsync acts as the name filter; since the token makes the
        // name unique, Single both returns the new row and fails the test if the lookup found
        // nothing or more than one.
        return (await provinces.GetPagedAsync(1, 1, null, null, null, name, null, null, null)).Single().Id;
    }

    private static async Task<int> NewCityAsync(ICityRepository cities, string name, int provinceId, bool status = true)
    {
        Assert.Equal(1, await cities.InsertAsync(new City { Name = name, Status = status, ProvinceId = provinceId, CreatedBy = "tester" }, Guid.Empty));
        // Same read-back as for provinces: a one-row page filtered by the unique city name yields
        // the generated id.
        return (await cities.GetPagedAsync(1, 1, null, null, null, name, null, null, null)).Single().Id;
    }

    [Fact]
    public async Task CountriesAreListedPagedCountedAndFiltered()
    {
        using var scope = TestHost.Scope();
        var countries = scope.Get<ICountryRepository>();
        var (token, codes) = await NewCountriesAsync(countries);

        // GetAllAsync is expected to return the three seeded countries in A, B, C order, inactive
        // C included.
        Assert.Equal(codes, (await countries.GetAllAsync()).Where(c => c.Name.Contains(token)).Select(c => c.Code));
        // Sorted by name ascending, page size 2: Beta (C) and Eta (B) fill page one and Zeta (A)
        // is alone on page two; the token is passed upper-cased, so the name filter must ignore
        // case.
        Assert.Equal([codes[2], codes[1]], (await countries.GetPagedAsync(1, 2, "country_name", "asc", "", token.ToUpper())).Select(c => c.Code));
        Assert.Equal([codes[0]], (await countries.GetPagedAsync(2, 2, "country_name", "asc", "", token.ToUpper())).Select(c => c.Code));
        // An unknown sort column does not fail; with DESC the rows come back C, B, A, and a code
        // filter of only a space is treated as no filter.
        Assert.Equal(codes.Reverse(), (await countries.GetPagedAsync(1, 10, "no_such_column", "DESC", " ", token)).Select(c => c.Code));
        // GetCountAsync takes a code filter and a name filter; the blank code is ignored, so all
        // three seeded rows count.
        Assert.Equal(3, await countries.GetCountAsync(" ", token));
        // A lower-cased code and an upper-cased token still match country B, so both filters
        // ignore case.
        Assert.Equal(1, await countries.GetCountAsync(codes[1].ToLower(), token.ToUpper()));
        // Code B with the name Zeta gives zero: B is named Eta and Zeta belongs to A, so both
        // filters must hold at once.
        Assert.Equal(0, await countries.GetCountAsync(codes[1], "Zeta"));

        // The creator filter TEST matches rows created by tester, so it is a case-insensitive
        // partial match; the result is sorted before comparing because its order is not asserted.
        var active = await countries.GetlFilters(true, "", token, "TEST", Today, "", "");
        Assert.Equal(codes[..2], active.Select(c => c.Code).Order());
        // With status false, the token in the code position picks out only C, showing the code
        // filter matches part of a code.
        Assert.Equal([codes[2]], (await countries.GetlFilters(false, token, "", "", Today, "", "")).Select(c => c.Code));
        // A creation date long before the test matches nothing even though the other filters
        // would.
        Assert.Empty(await countries.GetlFilters(true, "", token, "", "01-Jan-1999", "", ""));
    }

    [Fact]
    public async Task CountryIsFoundCheckedAndLookedUpByStatus()
    {
        using var scope = TestHost.Scope();
        var countries = scope.Get<ICountryRepository>();
        var (token, codes) = await NewCountriesAsync(countries);

        var found = await countries.GetByCodeAsync(codes[0]);
        // A never-modified row reads ModifiedBy as an empty string rather than null.
        Assert.Equal((codes[0], $"Zeta {token}", true, "tester", ""), (found.Code, found.Name, found.Status, found.CreatedBy, found.ModifiedBy));
        // The creation time is only checked to be within five minutes of now, in UTC.
        Assert.InRange(found.CreatedDate, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
        // An unknown code yields null rather than an exception.
        Assert.Null(await countries.GetByCodeAsync("none" + token));
        Assert.True(await countries.CheckCodeExistsAsync(codes[1]));
        Assert.False(await countries.CheckCodeExistsAsync("none" + token));

        // Active lookups come back ordered by name: Eta (B) before Zeta (A).
        Assert.Equal(codes[..2].Reverse(), (await countries.GetLookupItemsAsync(true)).Where(c => c.Name.Contains(token)).Select(c => c.Code));
        Assert.Equal([codes[2]], (await countries.GetLookupItemsAsync(false)).Where(c => c.Name.Contains(token)).Select(c => c.Code));
    }

    [Fact]
    public async Task CountryIsCreatedUpdatedAndDeletedAndADuplicateCodeLeavesNothing()
    {
        using var scope = TestHost.Scope();
        var countries = scope.Get<ICountryRepository>();
        var (token, codes) = await NewCountriesAsync(countries);

        var duplicate = new Country { Code = codes[0], Name = "Copy " + token, Status = true, CreatedBy = "tester" };
        // Reusing code A raises the database's unique-violation error straight through the
        // repository.
        var error = await Assert.ThrowsAsync<PostgresException>(() => countries.InsertAsync(duplicate, Guid.Empty));
        Assert.Equal(PostgresErrorCodes.UniqueViolation, error.SqlState);
        // The failed insert leaves no row under the copy's name.
        Assert.Equal(0, await countries.GetCountAsync("", "Copy " + token));

        // The update is keyed by Code and changes name, status and ModifiedBy in one row.
        Assert.Equal(1, await countries.UpdateAsync(new Country { Code = codes[0], Name = "Renamed " + token, Status = false, ModifiedBy = "editor" }, Guid.Empty));
        var updated = await countries.GetByCodeAsync(codes[0]);
        // CreatedBy survives the update although the passed entity leaves it unset.
        Assert.Equal(("Renamed " + token, false, "editor", "tester"), (updated.Name, updated.Status, updated.ModifiedBy, updated.CreatedBy));
        Assert.NotEqual(DateTime.MinValue, updated.ModifiedDate);

        // Deleting by code reports one row; the second delete of the same code reports zero rather
        // than throwing.
        Assert.Equal(1, await countries.DeleteAsync(new Country { Code = codes[0] }, Guid.Empty));
        Assert.Null(await countries.GetByCodeAsync(codes[0]));
        Assert.Equal(0, await countries.DeleteAsync(new Country { Code = codes[0] }, Guid.Empty));
    }

    [Fact]
    public async Task ProvincesAreListedPagedCountedAndFiltered()
    {
        using var scope = TestHost.Scope();
        var provinces = scope.Get<IProvinceRepository>();
        var (token, codes) = await NewCountriesAsync(scope.Get<ICountryRepository>());
        // Ids are in insert order: Pine, Oak and inactive Elm in country A, Ash in country B.
        int[] ids =
        [
            await NewProvinceAsync(provinces, $"Pine {token}", codes[0]),
            await NewProvinceAsync(provinces, $"Oak {token}", codes[0]),
            await NewProvinceAsync(provinces, $"Elm {token}", codes[0], status: false),
            await NewProvinceAsync(provinces, $"Ash {token}", codes[1]),
        ];

        var all = (await provinces.GetAllAsync()).Where(p => p.Name.Contains(token)).ToList();
        // GetAllAsync is expected to list provinces in id order.
        Assert.Equal(ids, all.Select(p => p.Id));
        // Each listed province carries its country's code and name, here Zeta for country A.
        Assert.Equal(($"Zeta {token}", codes[0]), (all[0].CountryName, all[0].CountryCode));

        // The arguments after the sort are id, name, status, country code and search text; sorted
        // by name within country A (code lower-cased), page one is Elm, Oak and page two is Pine,
        // with inactive Elm included because status is null.
        Assert.Equal([ids[2], ids[1]], (await provinces.GetPagedAsync(1, 2, "province_name", "asc", null, token, null, codes[0].ToLower(), null)).Select(p => p.Id));
        Assert.Equal([ids[0]], (await provinces.GetPagedAsync(2, 2, "province_name", "asc", null, token, null, codes[0].ToLower(), null)).Select(p => p.Id));
        // An unknown sort column with desc gives the reverse of id order, and a search of only
        // spaces is ignored.
        Assert.Equal(ids.Reverse(), (await provinces.GetPagedAsync(1, 10, "nope", "desc", null, token, null, null, "  ")).Select(p => p.Id));
        Assert.Equal(4, await provinces.GetCountAsync(null, token, null, null, "  "));
        // Active provinces in country A are Pine and Oak, so two.
        Assert.Equal(2, await provinces.GetCountAsync(null, token, true, codes[0], null));
        // Ash is in country B, named Eta plus the token, so the search text must also match the
        // country name; combined with Ash's id the count is one.
        Assert.Equal(1, await provinces.GetCountAsync(ids[3], null, null, null, "eta " + token));
        Assert.Single(await provinces.GetPagedAsync(1, 10, null, null, ids[3], null, null, null, "eta " + token));

        // Active provinces created by tester are Pine, Oak and Ash; Elm is left out by status.
        Assert.Equal([ids[0], ids[1], ids[3]], (await provinces.GetlFilters(true, null, token, "tester", Today, "", "")).Select(p => p.Id).Order());
        Assert.Equal([ids[2]], (await provinces.GetlFilters(false, ids[2], "", "", "", "", "")).Select(p => p.Id));
        // A non-empty sixth argument that no seeded row carries leaves nothing, even though the
        // other filters match.
        Assert.Empty(await provinces.GetlFilters(true, null, token, "", "", "someone", ""));
    }

    [Fact]
    public async Task ProvinceIsFoundWithItsCountryCheckedAndLookedUp()
    {
        using var scope = TestHost.Scope();
        var provinces = scope.Get<IProvinceRepository>();
        var (token, codes) = await NewCountriesAsync(scope.Get<ICountryRepository>());
        var active = await NewProvinceAsync(provinces, $"Pine {token}", codes[2]);
        var inactive = await NewProvinceAsync(provinces, $"Oak {token}", codes[2], status: false);
        var elsewhere = await NewProvinceAsync(provinces, $"Ash {token}", codes[0]);

        var found = await provinces.GetByIdAsync(active);
        Assert.Equal((active, $"Pine {token}", true, "tester"), (found!.Id, found.Name, found.Status, found.CreatedBy));
        // The province comes back with its whole country, here C: Beta, inactive, created by
        // tester.
        Assert.Equal((codes[2], $"Beta {token}", false, "tester"), (found.Country.Code, found.Country.Name, found.Country.Status, found.Country.CreatedBy));
        Assert.NotEqual(DateTime.MinValue, found.Country.CreatedDate);
        Assert.Null(await provinces.GetByIdAsync(-1));
        // The existence check ignores status, so an inactive province counts.
        Assert.True(await provinces.CheckIdExistsAsync(inactive));
        Assert.False(await provinces.CheckIdExistsAsync(-1));

        // Lookups filtered by country C return only the province with the requested status.
        Assert.Equal([active], (await provinces.GetLookupItemsAsync(true, codes[2])).Select(p => p.Id));
        Assert.Equal([inactive], (await provinces.GetLookupItemsAsync(false, codes[2])).Select(p => p.Id));
        // Without a country filter, active provinces come back ordered by name: Ash before Pine.
        Assert.Equal([elsewhere, active], (await provinces.GetLookupItemsAsync(true)).Where(p => p.Name.Contains(token)).Select(p => p.Id));
    }

    [Fact]
    public async Task ProvinceIsCreatedUpdatedAndDeletedAndAMissingCountryLeavesNothing()
    {
        using var scope = TestHost.Scope();
        var provinces = scope.Get<IProvinceRepository>();
        var (token, codes) = await NewCountriesAsync(scope.Get<ICountryRepository>());
        var id = await NewProvinceAsync(provinces, $"Pine {token}", codes[0]);

        var orphan = new Province { Name = $"Orphan {token}", Status = true, CountryCode = "none" + token, CreatedBy = "tester" };
        // A country code that does not exist raises a foreign-key violation.
        var error = await Assert.ThrowsAsync<PostgresException>(() => provinces.InsertAsync(orphan, Guid.Empty));
        Assert.Equal(PostgresErrorCodes.ForeignKeyViolation, error.SqlState);
        Assert.Equal(0, await provinces.GetCountAsync(null, "Orphan " + token, null, null, null));

        // The update can move a province to another country through CountryCode.
        Assert.Equal(1, await provinces.UpdateAsync(new Province { Id = id, Name = $"Fir {token}", Status = false, CountryCode = codes[1], ModifiedBy = "editor" }, Guid.Empty));
        var updated = await provinces.GetByIdAsync(id);
        Assert.Equal(($"Fir {token}", false, "editor", codes[1]), (updated!.Name, updated.Status, updated.ModifiedBy, updated.Country.Code));

        // Deleting needs only the Id on the passed entity.
        Assert.Equal(1, await provinces.DeleteAsync(new Province { Id = id }, Guid.Empty));
        Assert.False(await provinces.CheckIdExistsAsync(id));
    }

    [Fact]
    public async Task CitiesAreListedPagedAndCounted()
    {
        using var scope = TestHost.Scope();
        var cities = scope.Get<ICityRepository>();
        var provinces = scope.Get<IProvinceRepository>();
        var (token, codes) = await NewCountriesAsync(scope.Get<ICountryRepository>());
        var north = await NewProvinceAsync(provinces, $"North {token}", codes[0]);
        var south = await NewProvinceAsync(provinces, $"South {token}", codes[0]);
        // Cove, Bay and inactive Port are in North, Dale in South, in that id order.
        int[] ids =
        [
            await NewCityAsync(cities, $"Cove {token}", north),
            await NewCityAsync(cities, $"Bay {token}", north),
            await NewCityAsync(cities, $"Port {token}", north, status: false),
            await NewCityAsync(cities, $"Dale {token}", south),
        ];

        var all = (await cities.GetAllAsync()).Where(c => c.Name.Contains(token)).ToList();
        Assert.Equal(ids, all.Select(c => c.Id));
        // Each listed city carries its province id and name.
        Assert.Equal((north, $"North {token}"), (all[0].ProvinceId, all[0].ProvinceName));

        // Both the sort column and the token are upper-cased, so neither is case-sensitive; in
        // North, Bay and Cove fill page one.
        Assert.Equal([ids[1], ids[0]], (await cities.GetPagedAsync(1, 2, "CITY_NAME", "asc", null, token.ToUpper(), null, north, null)).Select(c => c.Id));
        // Page two holds only Port, which is inactive but still listed because status is null.
        Assert.Equal([ids[2]], (await cities.GetPagedAsync(2, 2, "city_name", "asc", null, token, null, north, null)).Select(c => c.Id));
        // An unknown column with DeSc orders by descending id here, so Dale, inserted last and in
        // South, comes first.
        Assert.Equal(south, (await cities.GetPagedAsync(1, 10, "unknown", "DeSc", null, token, null, null, " ")).First().ProvinceId);
        Assert.Equal(4, await cities.GetCountAsync(null, token, null, null, " "));
        // The search north matches the province name, and the active cities in North are Cove and
        // Bay, giving two.
        Assert.Equal(2, await cities.GetCountAsync(null, token, true, north, "north"));
        // Dale is in South, so searching North plus the token together with Dale's id counts
        // nothing.
        Assert.Equal(0, await cities.GetCountAsync(ids[3], null, null, null, "north " + token));
    }

    [Fact]
    public async Task CityIsFoundWithItsProvinceAndCountryCheckedAndLookedUp()
    {
        using var scope = TestHost.Scope();
        var cities = scope.Get<ICityRepository>();
        var provinces = scope.Get<IProvinceRepository>();
        var (token, codes) = await NewCountriesAsync(scope.Get<ICountryRepository>());
        // The province is inactive on purpose: its cities must still be read and looked up.
        var province = await NewProvinceAsync(provinces, $"North {token}", codes[0], status: false);
        var other = await NewProvinceAsync(provinces, $"South {token}", codes[0]);
        var active = await NewCityAsync(cities, $"Cove {token}", province);
        var inactive = await NewCityAsync(cities, $"Bay {token}", province, status: false);
        var elsewhere = await NewCityAsync(cities, $"Dale {token}", other);

        var found = await cities.GetByIdAsync(active);
        Assert.Equal((active, $"Cove {token}", true, "tester"), (found!.Id, found.Name, found.Status, found.CreatedBy));
        Assert.Equal((province, $"North {token}", false, "tester"), (found.Province.Id, found.Province.Name, found.Province.Status, found.Province.CreatedBy));
        // A city read nests its province and that province's country.
        Assert.Equal((codes[0], $"Zeta {token}", true), (found.Province.Country.Code, found.Province.Country.Name, found.Province.Country.Status));
        Assert.Null(await cities.GetByIdAsync(-1));
        Assert.True(await cities.CheckIdExistsAsync(inactive));
        Assert.False(await cities.CheckIdExistsAsync(-1));

        Assert.Equal([active], (await cities.GetLookupItemsAsync(true, province)).Select(c => c.Id));
        Assert.Equal([inactive], (await cities.GetLookupItemsAsync(false, province)).Select(c => c.Id));
        // Active lookups without a province filter come back ordered by name: Cove before Dale,
        // though Cove's province is inactive.
        Assert.Equal([active, elsewhere], (await cities.GetLookupItemsAsync(true)).Where(c => c.Name.Contains(token)).Select(c => c.Id));
    }

    [Fact]
    public async Task CityIsCreatedUpdatedAndDeletedAndAMissingProvinceLeavesNothing()
    {
        using var scope = TestHost.Scope();
        var cities = scope.Get<ICityRepository>();
        var (token, codes) = await NewCountriesAsync(scope.Get<ICountryRepository>());
        var province = await NewProvinceAsync(scope.Get<IProvinceRepository>(), $"North {token}", codes[0]);
        var id = await NewCityAsync(cities, $"Cove {token}", province);

        // Province id -1 matches no province, so the insert must fail on the foreign key.
        var orphan = new City { Name = $"Orphan {token}", Status = true, ProvinceId = -1, CreatedBy = "tester" };
        var error = await Assert.ThrowsAsync<PostgresException>(() => cities.InsertAsync(orphan, Guid.Empty));
        Assert.Equal(PostgresErrorCodes.ForeignKeyViolation, error.SqlState);
        Assert.Equal(0, await cities.GetCountAsync(null, "Orphan " + token, null, null, null));

        // No ProvinceId is set here, yet the city is expected to keep its province afterwards.
        Assert.Equal(1, await cities.UpdateAsync(new City { Id = id, Name = $"Bay {token}", Status = false, ModifiedBy = "editor" }, Guid.Empty));
        var updated = await cities.GetByIdAsync(id);
        Assert.Equal(($"Bay {token}", false, "editor", province), (updated!.Name, updated.Status, updated.ModifiedBy, updated.Province.Id));

        Assert.Equal(1, await cities.DeleteAsync(new City { Id = id }, Guid.Empty));
        Assert.False(await cities.CheckIdExistsAsync(id));
    }
}
