// Stand-in for the Sellerix framework's design-time factory (Sellerix.DAL.NpgsqlEF.DbContextFactory), over Npgsql.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;

namespace Sellerix.DAL.NpgsqlEF.DbContextFactory;

/// <summary>Makes a context on the connection string that appsettings.json beside the built assembly names.</summary>
public abstract class NpgsqlEFContextWithJsonConfigDesignFactory<TContext> : IDesignTimeDbContextFactory<TContext>
    where TContext : DbContext
{
    private readonly string connectionStringName;
    private readonly string migrationsHistoryTable;
    private readonly string schema;

    // configurationProviderType names where the settings come from; this stand-in reads appsettings.json only.
    protected NpgsqlEFContextWithJsonConfigDesignFactory(string connectionStringName, string migrationsHistoryTable,
        string schema, string configurationProviderType)
    {
        this.connectionStringName = connectionStringName;
        this.migrationsHistoryTable = migrationsHistoryTable;
        this.schema = schema;
    }

    public TContext CreateDbContext(string[] args)
    {
        IConfiguration configuration = new ConfigurationBuilder()
            .SetBasePath(Path.GetDirectoryName(typeof(TContext).Assembly.Location)!)
            .AddJsonFile("appsettings.json")
            .Build();
        var builder = new DbContextOptionsBuilder<TContext>().UseNpgsql(
            configuration.GetConnectionString(connectionStringName),
            npgsql => npgsql.MigrationsHistoryTable(migrationsHistoryTable, schema));
        return CreateInstance(builder);
    }

    protected abstract TContext CreateInstance(DbContextOptionsBuilder<TContext> dbContextOptionsBuilder);
}
