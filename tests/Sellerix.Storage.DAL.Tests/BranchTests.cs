/*
 * Tests of the branch, branch creator, user role and game user repositories. Each test runs on a
 * database that StorageTest has emptied, with identities restarted. Rows are written through the
 * shared Library and saved, then read back through Fresh, a repository on a new context, so the
 * assertions see what reached the table and not entities still tracked in memory. Updates that
 * must find a stored row go through NewLibrary for the same reason.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Common;

namespace Sellerix.Storage.DAL.Tests;

public class BranchTests : StorageTest
{
    /// <summary>
    /// Key 0 adds a branch whose Created and Updated get the same current Unix second; the
    /// 60-second window only allows for a slow run. A later update keeps Created, which is first
    /// set to 1 so a restamp would show. It restamps Updated and leaves Tags at "a" when null is
    /// passed for them.
    /// </summary>
    [Fact]
    public async Task CreateOrUpdateStampsCreatedOnlyForANewBranch()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        int before = CustomDate.Now;
        Branch branch = branches.CreateOrUpdate(0, "dev", "a", true);
        Library.SaveChanges();
        Assert.InRange(branch.Created, before, before + 60);
        Assert.Equal(branch.Created, branch.Updated);

        await branches.CreateOrUpdateAsync(branch.Id, created: 1, updated: 1);
        Library.SaveChanges();
        StorageRepositoryLibrary other = NewLibrary();
        // A separate context, so the branch is loaded from the table instead of reusing the entity
        // that Library still tracks.
        other.GetRepository<IBranchRepository>().CreateOrUpdate(branch.Id, "renamed", null, false);
        other.SaveChanges();

        Branch read = Fresh<IBranchRepository>().Query().Single();
        Assert.Equal(("renamed", "a", false, 1), (read.Name, read.Tags, read.IsActive, read.Created));
        Assert.InRange(read.Updated, before, before + 60);
    }

    /// <summary>
    /// Create is given every field and a parent entity that is not saved yet; EF Core fills
    /// ParentId when both rows are saved together. The update repeats this from another context,
    /// with a parent made there.
    /// </summary>
    [Fact]
    public async Task CreateAndCreateOrUpdateAsyncWriteEveryFieldAndTheParent()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        Branch main = branches.CreateOrUpdate(0, "main", null, true);
        Guid user = Guid.NewGuid();
        Branch child = branches.Create(null, "child", false, 10, 20, "3", "t", (BranchType)2, 30, user, parentBranch: main);
        Library.SaveChanges();

        Branch read = Fresh<IBranchRepository>().Query(id: child.Id).Single();
        Assert.Equal((main.Id, "child", false, 10, 20, "3", "t", (BranchType)2, 30, user),
            (read.ParentId, read.Name, read.IsActive, read.Created, read.Updated, read.ColorIndex, read.Tags, read.BranchType, read.DeletedAt, read.DeletedBy));

        StorageRepositoryLibrary other = NewLibrary();
        IBranchRepository otherBranches = other.GetRepository<IBranchRepository>();
        Branch parent = otherBranches.CreateOrUpdate(0, "parent", null, true);
        Guid deleter = Guid.NewGuid();
        await otherBranches.CreateOrUpdateAsync(child.Id, null, "moved", true, 11, 21, "4", "u", (BranchType)1, 31, deleter, parentBranch: parent);
        other.SaveChanges();

        read = Fresh<IBranchRepository>().Query(id: child.Id).Single();
        Assert.Equal((parent.Id, "moved", true, 11, 21, "4", "u", (BranchType)1, 31, deleter),
            (read.ParentId, read.Name, read.IsActive, read.Created, read.Updated, read.ColorIndex, read.Tags, read.BranchType, read.DeletedAt, read.DeletedBy));
    }

    /// <summary>
    /// Key 0 never matches a row, so each call adds a branch; the names are ordered first because
    /// row order is not asserted.
    /// </summary>
    [Fact]
    public void KeyZeroMakesANewBranchEachTime()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        branches.CreateOrUpdate(0, "a", null, true);
        branches.CreateOrUpdate(0, "b", null, true);
        Library.SaveChanges();

        Assert.Equal(new[] { "a", "b" }, Fresh<IBranchRepository>().Query().Select(x => x.Name).OrderBy(x => x));
    }

    [Fact]
    public async Task DeletedBranchesArePassedOverByTheListings()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        Branch b = branches.CreateOrUpdate(0, "b", "Red", true);
        Branch a = branches.CreateOrUpdate(0, "a", null, true);
        Branch c = branches.CreateOrUpdate(0, "c", "blue", false);
        Branch gone = branches.CreateOrUpdate(0, "d", "red", true);
        Library.SaveChanges();
        Guid user = Guid.NewGuid();
        // The test expects Delete to clear IsActive and set DeletedBy and DeletedAt, and every
        // listing below to leave d out.
        branches.Delete(gone.Id, user);
        Library.SaveChanges();

        IBranchRepository read = Fresh<IBranchRepository>();
        Branch deleted = read.Query(id: gone.Id).Single();
        Assert.Equal((false, user), (deleted.IsActive, deleted.DeletedBy));
        Assert.NotNull(deleted.DeletedAt);
        // The names come back in name order although b was added first; the inactive c is listed
        // only when the flag is false.
        Assert.Equal(new[] { "a", "b", "c" }, (await read.GetNamesAsync(false, default)).Select(x => x.Name));
        Assert.Equal(new[] { "a", "b" }, (await read.GetNamesAsync(true, default)).Select(x => x.Name));
        // a has no tags, so only b and c are listed; the active-only call below also drops c.
        Assert.Equal(new[] { (b.Id, "Red"), (c.Id, "blue") }, (await read.GetTagsAsync(false, default)).Select(x => (x.Id, x.Tags)).OrderBy(x => x.Id));
        Assert.Equal(new[] { b.Id }, (await read.GetTagsAsync(true, default)).Select(x => x.Id));
        Assert.Equal(3, await read.GetCountAsync(default));
        // "RED" is expected to find b's "Red" regardless of case, while d's "red" is passed over
        // as deleted. An empty tag gives a, the live branch without tags.
        Assert.Equal(new[] { b.Id }, await read.GetActiveBranchesIdsByTag("RED", default));
        Assert.Equal(new[] { a.Id }, await read.GetActiveBranchesIdsByTag("", default));
    }

    [Fact]
    public async Task ReadsBranches()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        Branch main = branches.CreateOrUpdate(0, "main", null, true);
        Branch beta = branches.Create(null, "beta", false, 0, 0, null, null, default, null, null, parentBranch: main);
        Branch alpha = branches.Create(null, "alpha", true, 0, 0, null, null, default, null, null, parentBranch: main);
        Library.SaveChanges();

        using StorageNpgsqlEFContext context = NewContext();
        // Built straight on a context of its own, so that context's change tracker shows only what
        // these reads tracked; it is expected to stay empty.
        var read = new BranchRepository(context);
        Assert.Equal(new[] { "alpha", "beta", "main" }, (await read.GetAllAsync(default)).Select(x => x.Name));
        Assert.Empty(context.ChangeTracker.Entries());
        // beta is inactive, so only main and alpha count; Order makes the check independent of row
        // order.
        Assert.Equal(new[] { main.Id, alpha.Id }, (await read.GetActiveBranchIds(default)).Order());
        Assert.Equal(new[] { "alpha", "main" }, (await read.GetActiveBranches(default)).Select(x => x.Name).Order());
        Assert.Equal("beta", read.GetName(beta.Id));
        Assert.Equal(main.Id, await read.GetMainId(default));
    }

    [Fact]
    public async Task RemoveBranchGivesItsChildrenItsParent()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        Branch main = branches.CreateOrUpdate(0, "main", null, true);
        Branch middle = branches.Create(null, "middle", true, 0, 0, null, null, default, null, null, parentBranch: main);
        branches.Create(null, "leaf1", true, 0, 0, null, null, default, null, null, parentBranch: middle);
        branches.Create(null, "leaf2", true, 0, 0, null, null, default, null, null, parentBranch: middle);
        Library.SaveChanges();

        StorageRepositoryLibrary other = NewLibrary();
        // Removing middle from another context should hand leaf1 and leaf2 middle's own parent,
        // main.
        await other.GetRepository<IBranchRepository>().RemoveBranchAsync(middle.Id);
        other.SaveChanges();

        // AsEnumerable moves the tuple projection into memory, since a C# expression tree cannot
        // hold a tuple literal.
        Assert.Equal(new (string?, int?)[] { ("leaf1", main.Id), ("leaf2", main.Id), ("main", null) },
            Fresh<IBranchRepository>().Query().OrderBy(x => x.Name).AsEnumerable().Select(x => (x.Name, x.ParentId)));
    }

    [Fact]
    public async Task BranchCreatorIsSavedWithItsNewBranch()
    {
        Guid user = Guid.NewGuid();
        Branch branch = Repository<IBranchRepository>().CreateOrUpdate(0, "new", null, true);
        IBranchCreatorRepository creators = Repository<IBranchCreatorRepository>();
        // One SaveChanges writes the branch and its creator, and the creator's Created is expected
        // to equal the branch's.
        creators.Create(user, branch);
        Library.SaveChanges();

        BranchCreator saved = Fresh<IBranchCreatorRepository>().Query(branchId: branch.Id).Single();
        Assert.Equal((user, branch.Created), (saved.CreatorId, saved.Created));

        // This should update the existing creator row, since a second row would make Single below
        // throw.
        await creators.CreateOrUpdateAsync(branch.Id, user, created: 7);
        Library.SaveChanges();
        Assert.Equal(7, Fresh<IBranchCreatorRepository>().Query(creatorId: user).Single().Created);
    }

    [Fact]
    public async Task UserRolesOnABranch()
    {
        Branch branch = Repository<IBranchRepository>().CreateOrUpdate(0, "b", null, true);
        // The branch is saved first so that its id exists before the role rows take it as a plain
        // int.
        Library.SaveChanges();
        IApplicationUserBranchRoleRepository roles = Repository<IApplicationUserBranchRoleRepository>();
        // With only the branch and user given, the role is expected to default to BranchRole.Read.
        roles.Create(branch.Id, "reader");
        roles.Create(branch.Id, "owner", "Owner", (BranchRole)2);
        Library.SaveChanges();

        IApplicationUserBranchRoleRepository read = Fresh<IApplicationUserBranchRoleRepository>();
        Assert.Equal(BranchRole.Read, read.Query(applicationUserId: "reader").Single().Roles);
        Assert.Equal("owner", read.Query(roles: (BranchRole)2).Single().ApplicationUserId);

        // Updating reader sets its name and role, so both users then hold (BranchRole)2.
        await roles.CreateOrUpdateAsync(branch.Id, "reader", "Reader", (BranchRole)2);
        Library.SaveChanges();
        Assert.Equal(new[] { "Owner", "Reader" }, Fresh<IApplicationUserBranchRoleRepository>()
            .Query(branchId: branch.Id, roles: (BranchRole)2).Select(x => x.ApplicationUserName).OrderBy(x => x));
    }

    [Fact]
    public async Task GameUserMovesToAnotherBranch()
    {
        IBranchRepository branches = Repository<IBranchRepository>();
        Branch first = branches.CreateOrUpdate(0, "first", null, true);
        Branch second = branches.CreateOrUpdate(0, "second", null, true);
        Library.SaveChanges();
        IGameUserBranchOldRepository users = Repository<IGameUserBranchOldRepository>();
        users.Create(42, first.Id, 100);
        Library.SaveChanges();

        // Only the branch changes: Created stays 100 and no row is left under first, so the user
        // is moved, not copied.
        await users.CreateOrUpdateAsync(42, branchId: second.Id);
        Library.SaveChanges();

        IGameUserBranchOldRepository read = Fresh<IGameUserBranchOldRepository>();
        Assert.Equal((second.Id, 100), read.Query(userId: 42).AsEnumerable().Select(x => (x.BranchId, x.Created)).Single());
        Assert.Empty(read.Query(branchId: first.Id));
    }
}
