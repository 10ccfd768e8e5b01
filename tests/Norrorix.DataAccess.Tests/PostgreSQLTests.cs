/*
 * Tests the PostgreSQL wrapper the repositories share: one instance per scope, the open,
 * transaction, execute and close cycle in async and sync form, and the rule that a non-query needs
 * an open connection and a transaction. Typed parameters and binary COPY import are tested too.
 * The wrapper holds one connection and one command. A caller sets CommandText and adds parameters
 * before each execute, and the parameters are cleared afterwards, so every call adds its own
 * again.
 */
using System.Data;
using Microsoft.Extensions.Configuration;
using Norrorix.Application.Interfaces.Identities;
using Norrorix.Application.Interfaces.Masters;
using Norrorix.Core.Interfaces.Externals;
using Norrorix.Core.Interfaces.Identities;
using Norrorix.DataAccess.DBConnections;
using Npgsql;
using NpgsqlTypes;

namespace Norrorix.DataAccess.Tests;

public class PostgreSQLTests
{
    [Fact]
    public void EveryRepositoryResolvesInAScopeAndSharesItsOnePostgreSQL()
    {
        Type[] repositories =
        [
            typeof(ICountryRepository), typeof(IProvinceRepository), typeof(ICityRepository), typeof(ITerminalRepository),
            typeof(ITerminalAreaRepository), typeof(IOutletRepository), typeof(IPriceRepository), typeof(IMeterClassRepository),
            typeof(IMeterRepository), typeof(ISTS_ModularRepository), typeof(IUserRepository), typeof(IAuthCodeRepository),
            typeof(IOAuthClientRepository), typeof(ITokenRepository)
        ];
        using var scope = TestHost.Scope();
        using var other = TestHost.Scope();
        var db = scope.Get<PostgreSQL>();
        // Each scope gets its own instance, and within a scope the same one is handed to every
        // consumer.
        Assert.NotSame(db, other.Get<PostgreSQL>());

        foreach (var type in repositories)
        {
            var repository = scope.ServiceProvider.GetService(type);
            Assert.NotNull(repository);
            // Reflection finds the single private instance field of type PostgreSQL in each
            // repository; Single fails if there is none or more than one.
            var field = repository.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Single(f => f.FieldType == typeof(PostgreSQL));
            Assert.Same(db, field.GetValue(repository));
        }
    }

    [Fact]
    public async Task AsyncCallsOpenWriteReadCommitRollBackAndClose()
    {
        using var scope = TestHost.Scope();
        var db = scope.Get<PostgreSQL>();

        // The temp table lives in this connection's session, so it stays visible to the later
        // commands on the same connection.
        await db.OpenAsync();
        Assert.Equal(ConnectionState.Open, db.DBConnection.State);
        await db.BeginTransactionAsync();
        db.CommandText = "CREATE TEMP TABLE work_async (id int, name text)";
        await db.ExecuteNonQueryAsync();
        db.CommandText = "INSERT INTO work_async VALUES (@id, @name)";
        db.AddParameter("@id", 1);
        db.AddParameter("@name", "kept");
        Assert.Equal(1, await db.ExecuteNonQueryAsync());
        await db.CommitTransactionAsync();

        await db.BeginTransactionAsync();
        db.CommandText = "INSERT INTO work_async VALUES (@id, @name)";
        db.AddParameter("@id", 2);
        db.AddParameter("@name", "rolled back");
        await db.ExecuteNonQueryAsync();
        // The second row is rolled back, so the count below stays at one; count(*) comes back as a
        // long.
        await db.RollbackAsync();

        db.CommandText = "SELECT count(*) FROM work_async";
        Assert.Equal(1L, await db.ExecuteScalarAsync());

        db.CommandText = "SELECT id, name FROM work_async WHERE id = @id";
        db.AddParameter("@id", 1);
        var names = new List<string>();
        // The result is cast to NpgsqlDataReader to use ReadAsync.
        using (var reader = (NpgsqlDataReader)await db.ExecuteReaderAsync())
            while (await reader.ReadAsync())
                names.Add(reader.GetString(1));
        Assert.Equal(["kept"], names);
        // The parameters were cleared by the execute that produced the reader.
        Assert.Empty(db.DBCommand.Parameters);

        await db.CloseAsync();
        Assert.Equal(ConnectionState.Closed, db.DBConnection.State);
    }

    [Fact]
    public void SyncCallsOpenWriteReadCommitRollBackAndClose()
    {
        using var scope = TestHost.Scope();
        var db = scope.Get<PostgreSQL>();

        db.Open();
        db.BeginTransaction();
        db.CommandText = "CREATE TEMP TABLE work_sync (id int)";
        db.ExecuteNonQuery();
        db.CommandText = "INSERT INTO work_sync VALUES (@id)";
        db.AddParameter("@id", 1);
        Assert.Equal(1, db.ExecuteNonQuery());
        db.CommitTransaction();

        db.BeginTransaction();
        db.CommandText = "INSERT INTO work_sync VALUES (@id)";
        db.AddParameter("@id", 2);
        db.ExecuteNonQuery();
        db.Rollback();

        db.CommandText = "SELECT count(*) FROM work_sync";
        Assert.Equal(1L, db.ExecuteScalar());
        db.CommandText = "SELECT id FROM work_sync";
        var reader = db.ExecuteReader();
        Assert.True(reader.Read());
        Assert.Equal(1, reader.GetInt32(0));
        Assert.False(reader.Read());
        // The reader is closed before the connection is closed.
        reader.Close();

        db.Close();
        Assert.Equal(ConnectionState.Closed, db.DBConnection.State);
    }

    [Fact]
    public async Task NonQueryNeedsATransactionAndAnOpenConnectionAndClearsItsParameters()
    {
        using var scope = TestHost.Scope();
        var db = scope.Get<PostgreSQL>();

        db.CommandText = "SELECT @x";
        db.AddParameter("@x", 1);
        // Before the connection is opened, the async non-query returns 0 instead of throwing.
        Assert.Equal(0, await db.ExecuteNonQueryAsync());

        await db.OpenAsync();
        // Once open but without a transaction, it throws a plain Exception with this message, and
        // the parameters are cleared even though it failed.
        var error = await Assert.ThrowsAsync<Exception>(() => db.ExecuteNonQueryAsync());
        Assert.Equal("Transaction has not been set yet", error.Message);
        Assert.Empty(db.DBCommand.Parameters);

        db.AddParameter("@x", 1);
        // The sync form fails the same way and clears its parameters too.
        Assert.Throws<Exception>(() => db.ExecuteNonQuery());
        Assert.Empty(db.DBCommand.Parameters);
    }

    [Fact]
    public void OpenFailsWhenTheServerCannotBeReached()
    {
        // Port 1 on localhost is meant to be unreachable; this test builds its own provider from
        // an in-memory setting instead of using TestHost.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["DBSettings:DefaultConnectionString"] = "Host=localhost;Port=1;Database=norrorix_test;Username=postgres;Password=postgres"
        }).Build();
        using var provider = new ServiceCollection().AddLogging().AddPersistenceServices(config).BuildServiceProvider();
        using var scope = provider.CreateScope();
        var db = scope.Get<PostgreSQL>();

        Assert.ThrowsAny<NpgsqlException>(() => db.Open());
        // A failed Open must not leave the connection marked open.
        Assert.NotEqual(ConnectionState.Open, db.DBConnection.State);
    }

    [Fact]
    public async Task TypedParametersSendNullsArraysAndBytea()
    {
        using var scope = TestHost.Scope();
        var db = scope.Get<PostgreSQL>();
        await db.OpenAsync();

        db.CommandText = "SELECT @n IS NULL AND pg_typeof(@n) = 'integer'::regtype";
        // A null value with an explicit Integer type reaches the server as a typed integer NULL;
        // the fourth argument set to true gives the same result.
        db.AddParameter("@n", NpgsqlDbType.Integer, null!);
        Assert.Equal(true, await db.ExecuteScalarAsync());
        db.AddParameter("@n", NpgsqlDbType.Integer, null!, true);
        Assert.Equal(true, await db.ExecuteScalarAsync());

        db.CommandText = "SELECT @v";
        db.AddParameter("@v", "first");
        // Adding a name that already exists keeps the first value, so the query returns first.
        db.AddParameter("@v", "second");
        Assert.Equal("first", await db.ExecuteScalarAsync());

        var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
        db.CommandText = "SELECT count(*) FROM unnest(@all) AS u(id) WHERE id = ANY(@ids)";
        // With no type given, Guid arrays are sent as uuid arrays; two of the three values are in
        // ids, so the count is 2.
        db.AddParameter("@all", null, new[] { ids[0], Guid.NewGuid(), ids[1] });
        db.AddParameter("@ids", null, ids);
        Assert.Equal(2L, await db.ExecuteScalarAsync());

        db.CommandText = "SELECT 3 = ANY(@ints)";
        // An int array is still compared as integers even with Text passed as the type.
        db.AddParameter("@ints", (NpgsqlDbType?)NpgsqlDbType.Text, new[] { 1, 2, 3 });
        Assert.Equal(true, await db.ExecuteScalarAsync());

        db.CommandText = "SELECT @b";
        // A byte array with no type round-trips as bytea.
        db.AddParameter("@b", null, new byte[] { 0, 1, 255 });
        Assert.Equal(new byte[] { 0, 1, 255 }, await db.ExecuteScalarAsync());

        // A double array is rejected at AddParameter, before anything is sent.
        Assert.Throws<NotSupportedException>(() => db.AddParameter("@d", null, new[] { 1.5 }));
    }

    [Fact]
    public async Task BinaryImportKeepsRowsOnlyAfterComplete()
    {
        using var scope = TestHost.Scope();
        var db = scope.Get<PostgreSQL>();
        await db.OpenAsync();
        await db.BeginTransactionAsync();
        db.CommandText = "CREATE TEMP TABLE work_import (id int, name text)";
        await db.ExecuteNonQueryAsync();
        await db.CommitTransactionAsync();

        // Writes two rows and completes only when asked; disposing the importer without
        // CompleteAsync cancels the COPY, so none of its rows are kept.
        async Task Import(bool complete)
        {
            await using var importer = await db.BeginBinaryImportAsync("COPY work_import (id, name) FROM STDIN (FORMAT BINARY)");
            foreach (var (id, name) in new[] { (1, "one"), (2, "two") })
            {
                await importer.StartRowAsync();
                await importer.WriteAsync(id, NpgsqlDbType.Integer);
                await importer.WriteAsync(name, NpgsqlDbType.Text);
            }
            if (complete) Assert.Equal(2UL, await importer.CompleteAsync());
        }

        // The count query is set once before both imports and is expected to still be in place
        // after each.
        db.CommandText = "SELECT count(*) FROM work_import";
        await Import(complete: false);
        Assert.Equal(0L, await db.ExecuteScalarAsync());
        await Import(complete: true);
        Assert.Equal(2L, await db.ExecuteScalarAsync());
    }
}
