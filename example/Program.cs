// A host's use of the data layer: it registers the library, opens a scope, creates a country, a
// province in it and a city in that, reads them back, and creates and finds a user. Each result is
// printed through AuditJsonOptions.Default. The values are new on every run, so it runs again on
// the same database. Start it after `bash db/setup.sh` with `dotnet run --project example`.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Entities.Identities;
using Norrorix.Core.Entities.Masters;
using Norrorix.Core.Interfaces.Identities;
using Norrorix.DataAccess;
using Norrorix.DataAccess.Helper.Serialization;

var config = new ConfigurationBuilder()
    .AddJsonFile("appsettings.json")
    .AddEnvironmentVariables()
    .Build();

var services = new ServiceCollection();
services.AddLogging();
services.AddPersistenceServices(config);
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();

static void Print(string label, object? value) => Console.WriteLine($"{label}: {JsonSerializer.Serialize(value, AuditJsonOptions.Default)}");

var run = Guid.NewGuid().ToString("N")[..8];
var countries = scope.ServiceProvider.GetRequiredService<ICountryRepository>();
var provinces = scope.ServiceProvider.GetRequiredService<IProvinceRepository>();
var cities = scope.ServiceProvider.GetRequiredService<ICityRepository>();
var users = scope.ServiceProvider.GetRequiredService<IUserRepository>();

var country = new Country { Code = "X" + run, Name = $"Example Land {run}", Status = true, CreatedBy = "example" };
await countries.InsertAsync(country, Guid.Empty);
Print("country", await countries.GetByCodeAsync(country.Code));

await provinces.InsertAsync(new Province { Name = $"Example Province {run}", Status = true, CountryCode = country.Code, CreatedBy = "example" }, Guid.Empty);
var provinceId = (await provinces.GetLookupItemsAsync(true, country.Code)).Single().Id;
Print("province", await provinces.GetByIdAsync(provinceId));

await cities.InsertAsync(new City { Name = $"Example City {run}", Status = true, ProvinceId = provinceId, CreatedBy = "example" }, Guid.Empty);
var cityId = (await cities.GetLookupItemsAsync(true, provinceId)).Single().Id;
Print("city", await cities.GetByIdAsync(cityId));
Print("cities, page 1", await cities.GetPagedAsync(1, 5, "city_id", "desc", null, null, true, null, null));
Print("cities in all", await cities.GetCountAsync(null, null, true, null, null));

var user = new User
{
    Id = Guid.NewGuid(),
    Username = $"example.{run}",
    PasswordHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("example password"))),
    DisplayName = "Example User"
};
await users.CreateAsync(user);
Print("user", await users.GetByUsernameAsync(user.Username));
