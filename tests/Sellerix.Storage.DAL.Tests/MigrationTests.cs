/*
 * Checks that every migration is applied and that the first has the expected name. It also checks
 * that the model has no changes missing from the migrations and that a branch round-trips through
 * the tables.
 */
using Microsoft.EntityFrameworkCore;

namespace Sellerix.Storage.DAL.Tests;

public class MigrationTests : StorageTest
{
    [Fact]
    public void AllMigrationsMakeTheSchemaThatTheModelMaps()
    {
        Assert.Equal(Context.Database.GetMigrations(), Context.Database.GetAppliedMigrations());
        Assert.Equal("20240101000000_CreateStorageTables", Context.Database.GetAppliedMigrations().First());
        Assert.False(Context.Database.HasPendingModelChanges());

        Branch branch = Repository<IBranchRepository>().CreateOrUpdate(0, "main", "tag", true);
        Library.SaveChanges();

        Branch read = Fresh<IBranchRepository>().Query(id: branch.Id).Single();
        Assert.Equal(("main", "tag", true), (read.Name, read.Tags, read.IsActive));
    }
}
