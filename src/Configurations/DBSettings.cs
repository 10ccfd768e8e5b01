/*
 * Holds the connection string that PostgreSQL uses to build its Npgsql connection.
 */
namespace Norrorix.DataAccess.Configurations;
public class DBSettings
{
    public string DefaultConnectionString { get; set; } = string.Empty;
}
