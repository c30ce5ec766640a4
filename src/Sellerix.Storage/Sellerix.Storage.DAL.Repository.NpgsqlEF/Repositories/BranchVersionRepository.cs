/*
 * Reads and writes branch version rows, each identified by the pair of version number and branch
 * id, as ByPk spells out for the base repository. Rows are added through Create or through the
 * find-or-create helpers, which fall back to CreateDefault when the pair is missing. The read
 * methods build on QueryInternal or DbSet to list a branch's versions, find the highest version
 * per branch or overall, and find which branch holds a given version.
 */
using Microsoft.EntityFrameworkCore;

using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

using System.Linq.Expressions;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class BranchVersionRepository : BaseRepository<BranchVersion, int, int>, IBranchVersionRepository
{
    private readonly StorageNpgsqlEFContext ed;

    public new Models.BranchVersion Create(
        int version,
        int branchId,
        Models.StorageVersion? storageVersion = null,
        Models.Branch? branch = null)
    {
        return Add(new BranchVersion(version, branchId, storageVersion, branch));
    }

    [Obsolete("Please use 'CreateOrUpdateAsync'")]
    public new Models.BranchVersion CreateOrUpdate(
        int version,
        int branchId,
        Models.StorageVersion? storageVersion = null,
        Models.Branch? branch = null)
    {
        Models.BranchVersion branchVersion = FindOrCreate(version, branchId);
        branchVersion.Update(storageVersion, branch);

        return branchVersion;
    }

    /// <summary>
    /// The lookup matches the (version, branchId) pair through ByPk, and Update is then applied to
    /// the found or newly added row.
    /// </summary>
    public async Task<Models.BranchVersion> CreateOrUpdateAsync(
        int version,
        int branchId,
        Models.StorageVersion? storageVersion = null,
        Models.Branch? branch = null,
        CancellationToken? token = null)
    {
        Models.BranchVersion branchVersion = await FindOrCreateAsync(version, branchId, token);
        branchVersion.Update(storageVersion, branch);

        return branchVersion;
    }

    /// <summary>
    /// Each non-null argument adds one equality filter, and the filters combine as AND; with both
    /// null the whole table comes back unfiltered.
    /// </summary>
    private IQueryable<Models.BranchVersion> QueryInternal(int? version = null, int? branchId = null)
    {
        IQueryable<Models.BranchVersion> x = DbSet;

        if (version != null) x = x.Where(entry => entry.Version == version.Value);
        if (branchId != null) x = x.Where(entry => entry.BranchId == branchId.Value);

        return x;
    }

    [Obsolete("Please move all query logic to partial Repository file")]
    public IQueryable<Models.BranchVersion> Query(int? version = null, int? branchId = null)
    {
        return QueryInternal(version, branchId);
    }

    /// <summary>
    /// fromVersion is inclusive and the list is newest first: rows with versions 3, 5 and 8 and
    /// fromVersion 5 give [8, 5].
    /// </summary>
    public Task<List<int>> GetVersions(
        int branchId,
        int fromVersion,
        CancellationToken token)
    {
        return QueryInternal(null, branchId)
            .Where(x => x.Version >= fromVersion)
            .OrderByDescending(x => x.Version)
            .Select(x => x.Version).ToListAsync(token);
    }

    /// <summary>
    /// MaxAsync over a non-nullable int throws when the branch has no rows, unlike
    /// GetMaxVersionAsync, which checks for rows first.
    /// </summary>
    public Task<int> GetBranchVersionAsync(int branchId, CancellationToken token)
    {
        return DbSet
            .Where(x => x.BranchId == branchId)
            .MaxAsync(x => x.Version, cancellationToken: token);
    }

    /// <summary>
    /// Grouping by branch makes the keys unique for ToDictionaryAsync; requested branches with no
    /// rows are absent from the result rather than mapped to zero.
    /// </summary>
    public Task<Dictionary<int, int>> GetBranchVersionAsync(IEnumerable<int> branchIds, CancellationToken token)
    {
        return QueryInternal()
            .Where(x => branchIds.Contains(x.BranchId))
            .GroupBy(x => x.BranchId)
            .ToDictionaryAsync(x => x.Key, x => x.Max(y => y.Version), cancellationToken: token);
    }

    public Task<Dictionary<int, int>> GetBranchVersionAsync(CancellationToken token)
    {
        return QueryInternal()
            .GroupBy(x => x.BranchId)
            .ToDictionaryAsync(x => x.Key, x => x.Max(y => y.Version), cancellationToken: token);
    }

    /// <summary>
    /// Synchronous form of the single-branch GetBranchVersionAsync, with the same exception when
    /// the branch has no rows.
    /// </summary>
    public int GetBranchVersion(int branchId)
    {
        return DbSet
            .Where(x => x.BranchId == branchId)
            .Max(x => x.Version);
    }

    /// <summary>
    /// Returns 0 on an empty table; when several branches share the top version, the query does not
    /// fix which of them is returned.
    /// </summary>
    public Task<int> GetBranchWithMaxVersionAsync(CancellationToken token)
    {
        return DbSet
            .OrderByDescending(x => x.Version)
            .Select(x => x.BranchId)
            .FirstOrDefaultAsync(token);
    }

    public Task<List<int>> GetVersionsAsync(int branchId, CancellationToken token)
    {
        return DbSet
            .Where(x => x.BranchId == branchId)
            .Select(x => x.Version)
            .ToListAsync(token);
    }

    /// <summary>
    /// Passes zero for both key values and relies on the supplied StorageVersion and Branch objects
    /// for the links.
    /// </summary>
    public Models.BranchVersion Create(Models.StorageVersion version, Models.Branch branch)
    {
        return Create(0, 0, version, branch);
    }

    /// <summary>
    /// Returns 0 when no row has that version.
    /// </summary>
    public int GetMaxVersionBranchId(int maxVersion)
    {
        return QueryInternal(version: maxVersion)
            .Select(x => x.BranchId)
            .FirstOrDefault();
    }

    /// <summary>
    /// The AnyAsync check keeps MaxAsync from throwing on an empty table, so an empty table yields
    /// 0, at the cost of a second query.
    /// </summary>
    public async Task<int> GetMaxVersionAsync(CancellationToken token)
    {
        return await DbSet.AnyAsync(token) ? await DbSet.Select(x => x.Version).MaxAsync(token) : 0;
    }

    public Task TruncateAsync(CancellationToken token)
    {
        // RESTART IDENTITY resets the table's identity sequences, and CASCADE also truncates the
        // tables whose foreign keys reference it.
        return ed.ExecuteSqlAsync("TRUNCATE TABLE dbo.\"BranchVersions\" RESTART IDENTITY CASCADE;", token);
    }

    /// <summary>
    /// maxVersion is inclusive, and the query sets no order for the list.
    /// </summary>
    public List<int> GetBranchVersions(int branchId, int maxVersion)
    {
        return QueryInternal(branchId: branchId)
            .Where(x => x.Version <= maxVersion)
            .Select(x => x.Version).ToList();
    }

    public HashSet<int> GetVersionsByBranchId(int branchId)
    {
        return QueryInternal(branchId: branchId).Select(x => x.Version).ToHashSet();
    }

    protected override Expression<Func<BranchVersion, bool>> ByPk(int version, int branchId)
    {
        return x => x.Version == version && x.BranchId == branchId;
    }

    /// <summary>
    /// The new row is built from the two key values alone and added to the set.
    /// </summary>
    protected override BranchVersion CreateDefault(int version, int branchId)
    {
        return Add(new BranchVersion(version, branchId));
    }
}
