/*
 * Tests that a repository library reaches the database named in settings and writes through
 * several repositories in one save. Also checks that both read-only libraries read saved rows
 * without tracking them.
 */
using Microsoft.EntityFrameworkCore;

namespace Sellerix.Storage.DAL.Tests;

public class LibraryTests : StorageTest
{
    [Fact]
    public void LibraryFromSettingsWritesThroughSeveralRepositoriesAndSavesOnce()
    {
        Branch branch;
        StorageVersionManager version;
        // The parameterless library builds its own context from settings. All four repositories
        // share that context, so one SaveChanges writes four rows.
        using (IStorageRepositoryLibrary library = new StorageRepositoryLibrary())
        {
            branch = library.GetRepository<IBranchRepository>().CreateOrUpdate(0, "main", null, true);
            version = library.GetRepository<IStorageVersionManagerRepository>().Create(Guid.NewGuid(), "init");
            library.GetRepository<IVersionBranchReferenceRepository>().Create(version, branch);
            // Given version 0, the pair is still read back under version.Id, so the version entity
            // decides it.
            library.GetRepository<IStoragePairRepository>().Create(1, 0, new byte[] { 7 }, version);
            Assert.Equal(4, library.SaveChanges());
        }

        using IStorageRepositoryLibrary reader = new StorageRepositoryLibrary(NewContext());
        Assert.Equal(version.Id, reader.GetRepository<IVersionBranchReferenceRepository>().GetBranchVersion(branch.Id));
        Assert.Equal(new byte[] { 7 }, reader.GetRepository<IStoragePairRepository>().GetStoragePairBytes(1, version.Id));
    }

    [Fact]
    public async Task ReadOnlyLibrariesReadWhatWasSavedWithoutTrackingIt()
    {
        Repository<IBranchRepository>().CreateOrUpdate(0, "main", null, true);
        Library.SaveChanges();

        using IStorageReadOnlyRepositoryLibrary storageReadOnly = new StorageReadOnlyRepositoryLibrary();
        using IStorageRepositoryLibrary readOnly = new ReadOnlyRepositoryLibrary();
        // Both Context values are typed object so that the two tuples share one type; each is cast
        // back to DbContext to inspect its tracking.
        foreach ((IBranchRepository branches, object context) in new[]
        {
            (storageReadOnly.GetRepository<IBranchRepository>(), (object)storageReadOnly.Context),
            (readOnly.GetRepository<IBranchRepository>(), readOnly.Context),
        })
        {
            Assert.Equal("main", (await branches.GetActiveBranches(default)).Single().Name);
            Assert.Empty(((DbContext)context).ChangeTracker.Entries());
        }
    }
}
