/*
 * Manages storage version rows, identified by an integer Id, which record a user id, a created
 * value and a reason. Create and the find-or-create methods add or fill rows. The read methods
 * list ids, find the highest id, or load versions above a threshold or within a given set.
 * QueryInternal holds the shared filtering that the obsolete Query exposes.
 */
using Microsoft.EntityFrameworkCore;

using Sellerix.Common;
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

using System.Linq.Expressions;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class StorageVersionRepository : BaseRepository<StorageVersion, int>, IStorageVersionRepository
{
    private readonly StorageNpgsqlEFContext ef;

    public new Models.StorageVersion Create(
        Guid userId,
        int created,
        string reason,
        ICollection<Models.StoragePair>? storagePairs = null,
        ICollection<Models.BranchVersion>? versionBranchReferences = null)
    {
        return Add(new StorageVersion(userId, created, reason, storagePairs, versionBranchReferences, null));
    }

    [Obsolete("Please use 'CreateOrUpdateAsync'")]
    public new Models.StorageVersion CreateOrUpdate(
        int id,
        Guid? userId = null,
        int? created = null,
        string? reason = null,
        ICollection<Models.StoragePair>? storagePairs = null,
        ICollection<Models.BranchVersion>? versionBranchReferences = null)
    {
        Models.StorageVersion storageVersion = FindOrCreate(id);
        storageVersion.Update(userId, created, reason, storagePairs, versionBranchReferences);

        return storageVersion;
    }

    /// <summary>
    /// Finds the row by Id through ByPk, or gets one from CreateDefault if it is missing, then
    /// applies the given values with Update.
    /// </summary>
    public async Task<Models.StorageVersion> CreateOrUpdateAsync(
        int id,
        Guid? userId = null,
        int? created = null,
        string? reason = null,
        ICollection<Models.StoragePair>? storagePairs = null,
        ICollection<Models.BranchVersion>? versionBranchReferences = null,
        CancellationToken? token = null)
    {
        Models.StorageVersion storageVersion = await FindOrCreateAsync(id, token);
        storageVersion.Update(userId, created, reason, storagePairs, versionBranchReferences);

        return storageVersion;
    }

    [Obsolete("Please move all query logic to partial Repository file")]
    public IQueryable<Models.StorageVersion> Query(int? id = null, Guid? userId = null, int? created = null,
        string? reason = null)
    {
        return QueryInternal(id, userId, created, reason);
    }

    /// <summary>
    /// Uses CustomDate.Now as the created value, so the timestamp is taken when this call runs.
    /// </summary>
    public Models.StorageVersion Create(Guid userId, string reason)
    {
        return Create(userId, CustomDate.Now, reason);
    }

    public Task<List<int>> GetIdsAsync(CancellationToken token)
    {
        return DbSet.Select(x => x.Id).ToListAsync(token);
    }
    /// <summary>
    /// Returns the highest Id, or 0 when the table is empty.
    /// </summary>
    public int GetLastVersion()
    {
        return DbSet
            .OrderByDescending(x => x.Id)
            .Select(x => x.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// The comparison is strict: with ids 1 to 5 and maxVersion 3, the result holds rows 4 and 5.
    /// </summary>
    public Task<List<StorageVersion>> GetWithGreaterVersionAsync(int maxVersion, CancellationToken token)
    {
        return DbSet
            .Where(x => x.Id > maxVersion)
            .ToListAsync(token);
    }

    /// <summary>
    /// Gives the same value as GetLastVersion but checks for rows first, so MaxAsync cannot throw
    /// on an empty table.
    /// </summary>
    public async Task<int> GetMaxVersionAsync(CancellationToken token)
    {
        return await DbSet.AnyAsync(token) ? await DbSet.Select(x => x.Id).MaxAsync(token) : 0;
    }

    public Task<List<StorageVersion>> GetAsync(IEnumerable<int> versions, CancellationToken token)
    {
        return DbSet.Where(x => versions.Contains(x.Id)).ToListAsync(token);
    }

    public Task TruncateAsync(CancellationToken token)
    {
        // RESTART IDENTITY resets the Id sequence, and CASCADE also empties every table with a
        // foreign key to this one.
        return ef.ExecuteSqlAsync("TRUNCATE TABLE dbo.\"StorageVersions\" RESTART IDENTITY CASCADE;", token);
    }

    protected override Expression<Func<StorageVersion, bool>> ByPk(int id)
    {
        return x => x.Id == id;
    }

    /// <summary>
    /// The requested id is not passed on; the entity comes from the parameterless constructor.
    /// </summary>
    protected override StorageVersion CreateDefault(int id)
    {
        return Add(new StorageVersion());
    }
    
    /// <summary>
    /// Each non-null argument adds one equality filter, and the filters combine as AND; with all
    /// arguments null every row is returned.
    /// </summary>
    private IQueryable<Models.StorageVersion> QueryInternal(
        int? id = null,
        Guid? userId = null,
        int? created = null,
        string? reason = null)
    {
        IQueryable<Models.StorageVersion> x = DbSet;

        if (id != null) x = x.Where(entry => entry.Id == id.Value);
        if (userId != null) x = x.Where(entry => entry.UserId == userId);
        if (created != null) x = x.Where(entry => entry.Created == created.Value);
        if (reason != null) x = x.Where(entry => entry.Reason == reason);

        return x;
    }
}
