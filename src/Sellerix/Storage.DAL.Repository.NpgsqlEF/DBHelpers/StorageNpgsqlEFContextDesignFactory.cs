/*
 * Builds StorageNpgsqlEFContext for EF Core design-time tools, such as adding or applying
 * migrations, passing the connection string name and migration history settings to the shared base
 * factory.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Configuration;
using Sellerix.DAL.NpgsqlEF.DbContextFactory;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers
{
    public class StorageNpgsqlEFContextDesignFactory : NpgsqlEFContextWithJsonConfigDesignFactory<StorageNpgsqlEFContext>
    {
        public StorageNpgsqlEFContextDesignFactory() : this("StorageEntities")
        { }

        /// <summary>
        /// Defaults to the StorageEntities connection string; the __EFMigrationsHistory table is
        /// kept in dbo, the model's default schema.
        /// </summary>
        public StorageNpgsqlEFContextDesignFactory(string connectionStringName) : base(connectionStringName,
            "__EFMigrationsHistory",
            "dbo",
            ConfigurationVariables.ConfigurationProviderTypeValue)
        { }

        protected override StorageNpgsqlEFContext CreateInstance(
            DbContextOptionsBuilder<StorageNpgsqlEFContext> dbContextOptionsBuilder)
        {
            return new StorageNpgsqlEFContext(dbContextOptionsBuilder.Options);
        }
    }
}
