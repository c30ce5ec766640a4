/*
 * Tests of the storage version, version-to-branch reference, storage pair and storage info
 * repositories. Each test writes through the shared Library and reads back on a new context. Ids
 * restart at 1 per test, so versions saved in sequence get ascending ids, and the max-version and
 * ordering checks depend on that.
 */
using System.Text;
using Sellerix.Common;

namespace Sellerix.Storage.DAL.Tests;

public class StorageTests : StorageTest
{
    /// <summary>
    /// UTF-8 bytes of a short text; Assert.Equal compares such arrays element by element.
    /// </summary>
    private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

    [Fact]
    public async Task StorageVersionsAreStampedAndNumberedInOrder()
    {
        IStorageVersionManagerRepository versions = Repository<IStorageVersionManagerRepository>();
        int before = CustomDate.Now;
        StorageVersionManager first = versions.Create(Guid.NewGuid(), "first");
        Library.SaveChanges();
        // Saved after first in a separate save, so second gets the higher id, which GetLastVersion
        // is expected to return.
        StorageVersionManager second = versions.Create(Guid.NewGuid(), "second");
        Library.SaveChanges();

        IStorageVersionManagerRepository read = Fresh<IStorageVersionManagerRepository>();
        Assert.InRange(read.Query(reason: "first").Single().Created, before, before + 60);
        Assert.Equal(new[] { first.Id, second.Id }, (await read.GetAllIdsAsync(default)).Order());
        Assert.Equal(second.Id, read.GetLastVersion());
    }

    [Fact]
    public async Task VersionsOfBranches()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        IStorageVersionManagerRepository managers = Repository<IStorageVersionManagerRepository>();
        IVersionBranchReferenceRepository references = Repository<IVersionBranchReferenceRepository>();
        Branch a = branches.CreateOrUpdate(0, "a", null, true);
        Branch b = branches.CreateOrUpdate(0, "b", null, true);
        var v = new List<StorageVersionManager>();
        // Versions go to a, a, b, a, so v[0], v[1] and v[3] belong to a and v[2] to b. Each
        // version is saved before its reference is made.
        foreach (Branch branch in new[] { a, a, b, a })
        {
            StorageVersionManager version = managers.Create(Guid.NewGuid(), "v");
            Library.SaveChanges();
            references.Create(version, branch);
            v.Add(version);
        }
        Library.SaveChanges();

        IVersionBranchReferenceRepository read = Fresh<IVersionBranchReferenceRepository>();
        // From v[1] up, newest first: v[3], v[1]. GetBranchVersions below gives the other side, up
        // to v[1]: v[0], v[1].
        Assert.Equal(new[] { v[3].Id, v[1].Id }, await read.GetVersions(a.Id, v[1].Id, default));
        Assert.Equal(v[3].Id, await read.GetBranchVersionAsync(a.Id, default));
        Assert.Equal(new Dictionary<int, int> { [b.Id] = v[2].Id }, await read.GetBranchVersionAsync(new[] { b.Id }, default));
        Assert.Equal(new Dictionary<int, int> { [a.Id] = v[3].Id, [b.Id] = v[2].Id }, await read.GetBranchVersionAsync(default));
        Assert.Equal(v[2].Id, read.GetBranchVersion(b.Id));
        // a, because v[3] is the highest version of all.
        Assert.Equal(a.Id, await read.GetBranchWithMaxVersionAsync(default));
        Assert.Equal(new[] { v[0].Id, v[1].Id, v[3].Id }, (await read.GetAllAsync(a.Id, default)).Order());
        Assert.Equal(b.Id, read.GetMaxVersionBranchId(v[2].Id));
        Assert.Equal(new HashSet<int> { v[0].Id, v[1].Id, v[3].Id }, read.GetVersionsByBranchId(a.Id));
        Assert.Equal(new[] { v[0].Id, v[1].Id }, read.GetBranchVersions(a.Id, v[1].Id).Order());
    }

    [Fact]
    public void StoragePairsKeepAValuePerKeyAndVersion()
    {
        IStorageVersionManagerRepository managers = Repository<IStorageVersionManagerRepository>();
        IStoragePairRepository pairs = Repository<IStoragePairRepository>();
        StorageVersionManager v1 = managers.Create(Guid.NewGuid(), "1");
        StorageVersionManager v2 = managers.Create(Guid.NewGuid(), "2");
        StorageVersionManager v3 = managers.Create(Guid.NewGuid(), "3");
        Library.SaveChanges();
        // Key 10 gets values in v1 and v2, key 20 only in v1, and key 30 only in v3.
        pairs.Create(10, v1.Id, Bytes("a"));
        pairs.Create(10, v2.Id, Bytes("b"));
        pairs.Create(20, v1.Id, Bytes("x"));
        pairs.Create(30, v3.Id, Bytes("z"));
        Library.SaveChanges();
        // Passed 0 together with the v3 entity; the reads below treat this as key 10's newest
        // value.
        StoragePair last = pairs.Create(10, 0, Bytes("c"), v3);
        Library.SaveChanges();

        IStoragePairRepository read = Fresh<IStoragePairRepository>();
        Assert.Equal(Bytes("b"), read.GetStoragePairBytes(10, v2.Id));
        // Key 20 has no value in v2 itself, and this lookup does not fall back to v1.
        Assert.Null(read.GetStoragePairBytes(20, v2.Id));
        Assert.Equal(Bytes("c"), read.LastOrDefault(10)!.Value);
        // The version of key 10 before the v3 pair is v2, hence "b".
        Assert.Equal(Bytes("b"), read.GetPreviousVersionStoragePair(last)!.Value);
        Assert.Equal(v2.Id, read.GetStoragePairMaxVersion(10, new List<int> { v1.Id, v2.Id }));
        // Only v1 and v2 count, so key 30, stored only in v3, is absent and key 10 maps to v2. The
        // next call takes its arguments in the opposite order.
        Assert.Equal(new Dictionary<long, int> { [10] = v2.Id, [20] = v1.Id },
            read.GetKeysWithMaxVersion(new List<int> { v1.Id, v2.Id }, new long[] { 10, 20, 30 }));
        Assert.Equal(new Dictionary<long, byte[]> { [10] = Bytes("b"), [20] = Bytes("x") },
            read.GetKeysWithValuesByMaxVersion(new long[] { 10, 20, 30 }, new List<int> { v1.Id, v2.Id }));
    }

    [Fact]
    public async Task StorageInfoTextIsAddedThenUpdatedInPlace()
    {
        IStorageInfoRepository infos = Repository<IStorageInfoRepository>();
        // Two rows under key 5, told apart by 1 and 2 in the second argument, are added in one
        // context before saving.
        await infos.CreateOrUpdateAsync(5, 1, 0, "first");
        await infos.CreateOrUpdateAsync(5, 2, 0, "other");
        Library.SaveChanges();
        StorageRepositoryLibrary other = NewLibrary();
        // From another context this replaces the text of (5, 1, 0) in place, leaving two rows
        // under key 5.
        await other.GetRepository<IStorageInfoRepository>().CreateOrUpdateAsync(5, 1, 0, "second");
        other.SaveChanges();

        IStorageInfoRepository read = Fresh<IStorageInfoRepository>();
        Assert.Equal("second", read.Query(5, 1, 0).Single().Text);
        Assert.Equal(2, read.Query(storageGridKey: 5).Count());
        Assert.Equal("other", read.Query(type: 2).Single().Text);
        Assert.Equal(new[] { "other", "second" }, read.Query(index: 0).Select(x => x.Text).OrderBy(x => x));
    }
}
