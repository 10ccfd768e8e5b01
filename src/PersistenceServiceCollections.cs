/*
 * Registers the data layer with dependency injection. It binds the "DBSettings" configuration
 * section to DBSettings options and maps each repository interface to its implementation with a
 * scoped lifetime. It also registers the PostgreSQL wrapper that those repositories take in their
 * constructors. Because everything is scoped, all repositories resolved within one scope receive
 * the same PostgreSQL instance.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Norrorix.Application.Interfaces.Identities;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Interfaces.Externals;
using Norrorix.Core.Interfaces.Identities;
using Norrorix.DataAccess.Configurations;
using Norrorix.DataAccess.DBConnections;
using Norrorix.DataAccess.Repository.Master;
using Norrorix.DataAccess.Repository.Master.Externals;
using Norrorix.DataAccess.Repository.Identities;

namespace Norrorix.DataAccess
{
    public static class PersistenceServiceCollections
    {
        public static IServiceCollection AddPersistenceServices(this IServiceCollection services, IConfiguration config)
        {
            // Uses the options pattern, so consumers read the values through IOptions<DBSettings>.
            // A missing section leaves DBSettings at its defaults instead of failing here.
            services.Configure<DBSettings>(config.GetSection("DBSettings"));

            // Registered as its concrete type and scoped, so one instance is shared by every
            // repository resolved from the same scope.
            services.AddScoped<PostgreSQL>();
            services.AddScoped<ICountryRepository, CountryRepository>();
            services.AddScoped<IProvinceRepository, ProvinceRepository>();
            services.AddScoped<ICityRepository, CityRepository>();
            services.AddScoped<ITerminalRepository, TerminalRepository>();
            services.AddScoped<ITerminalAreaRepository, TerminalAreaRepository>();
            services.AddScoped<IOutletRepository, OutletRepository>();
            services.AddScoped<IMeterClassRepository, MeterClassRepository>();
            services.AddScoped<IMeterRepository, MeterRepository>();
            services.AddScoped<IPriceRepository, PriceRepository>();

            services.AddScoped<ISTS_ModularRepository, STSModularRepository>();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<IAuthCodeRepository, AuthCodeRepository>();
            services.AddScoped<IOAuthClientRepository, OAuthClientRepository>();
            services.AddScoped<ITokenRepository, TokenRepository>();

            // Returning the collection lets callers chain further registrations.
            return services;
        }
    }
}
