using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace Norrorix.DataAccess.Tests;

/// <summary>
/// Builds the container the way a host does: configuration with the connection string (the
/// environment variable DBSettings__DefaultConnectionString overrides the default), AddLogging and
/// AddPersistenceServices. Tests work in a scope of it, on values made unique per test.
/// </summary>
public static class TestHost
{
    private static readonly IConfiguration Config = new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["DBSettings:DefaultConnectionString"] = "Host=localhost;Port=5432;Database=norrorix_test;Username=postgres;Password=postgres"
        })
        .AddEnvironmentVariables()
        .Build();

    private static readonly ServiceProvider Provider = new ServiceCollection()
        .AddLogging()
        .AddPersistenceServices(Config)
        .BuildServiceProvider();

    public static IServiceScope Scope() => Provider.CreateScope();

    public static T Get<T>(this IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();

    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

    /// <summary>
    /// Runs one statement on a connection of its own, with the values bound as $1, $2 and so on,
    /// and returns the first column of the first row.
    /// </summary>
    public static async Task<object?> SqlAsync(string sql, params object[] values)
    {
        await using var connection = new NpgsqlConnection(Config["DBSettings:DefaultConnectionString"]);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        foreach (var value in values)
            command.Parameters.Add(new NpgsqlParameter { Value = value });
        return await command.ExecuteScalarAsync();
    }
}
