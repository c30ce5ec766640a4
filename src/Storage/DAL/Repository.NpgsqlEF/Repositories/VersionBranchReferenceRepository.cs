/*
 * Manages rows linking a storage version to a branch, keyed by the pair of version and branch id.
 * Writes mirror the version repository: Create wraps Add, and the create-or-update methods fetch
 * or create by both key parts before calling Update with the navigation objects. Reads start from
 * QueryInternal or Query over DbSet and answer per-branch questions: which versions a branch
 * holds, its highest version, and which branch holds a given or the highest version.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class VersionBranchReferenceRepository : BaseRepository<VersionBranchReference, int, int>, IVersionBranchReferenceRepository
{
	public VersionBranchReferenceRepository(StorageNpgsqlEFContext dbContext) : base(dbContext)
	{
	}

	public VersionBranchReference Create(int version, int branchId, StorageVersionManager? storageVersionManagers = null, Branch? branch = null)
	{
		return Add(new VersionBranchReference(version, branchId, storageVersionManagers, branch));
	}

	protected override VersionBranchReference CreateDefault(int version, int branchId)
	{
		return Add(new VersionBranchReference(version, branchId));
	}

	[Obsolete("Please use 'CreateOrUpdateAsync'")]
	public VersionBranchReference CreateOrUpdate(int version, int branchId, StorageVersionManager? storageVersionManagers = null, Branch? branch = null)
	{
		var entry = FindOrCreate(version, branchId);
		entry.Update(storageVersionManagers, branch);
		return entry;
	}

	public async Task<VersionBranchReference> CreateOrUpdateAsync(int version, int branchId, StorageVersionManager? storageVersionManagers = null, Branch? branch = null, CancellationToken? cancellationToken = null)
	{
		var entry = await FindOrCreateAsync(version, branchId, cancellationToken);
		entry.Update(storageVersionManagers, branch);
		return entry;
	}

	/// <summary>
	/// A null argument adds no filter; with both set, the query narrows to the single composite-key
	/// row.
	/// </summary>
	private IQueryable<VersionBranchReference> QueryInternal(int? version = null, int? branchId = null)
	{
		var query = DbSet as IQueryable<VersionBranchReference>;

		if (version is not null)
		{
			query = query.Where(entry => entry.Version == version.Value);
		}

		if (branchId is not null)
		{
			query = query.Where(entry => entry.BranchId == branchId.Value);
		}
		return query;
	}

	[Obsolete("Please move all query logic to partial Repository file")]
	public IQueryable<VersionBranchReference> Query(int? version = null, int? branchId = null)
	{
		return QueryInternal(version, branchId);
	}

	/// <summary>
	/// Both key parts must match, so rows with the same version on other branches are not hit.
	/// </summary>
	protected override System.Linq.Expressions.Expression<Func<VersionBranchReference, bool>> ByPk(int version, int branchId)
	{
		return (x) => x.Version == version && x.BranchId == branchId;
	}

	/// <summary>
	/// The lower bound is inclusive and results run newest first, so branch versions 2, 5 and 7
	/// with fromVersion 5 give [7, 5].
	/// </summary>
	public Task<List<int>> GetVersions(int branchId, int fromVersion, CancellationToken cancellationToken)
	{
		return QueryInternal(branchId: branchId)
			.Where(x => x.Version >= fromVersion)
			.OrderByDescending(x => x.Version)
			.Select(x => x.Version)
			.ToListAsync(cancellationToken);
	}

	/// <summary>
	/// MaxAsync over an empty set throws, so a branch with no references raises an error instead of
	/// returning 0.
	/// </summary>
	public Task<int> GetBranchVersionAsync(int branchId, CancellationToken cancellationToken)
	{
		return Query()
			.Where(x => x.BranchId == branchId)
			.MaxAsync(x => x.Version, cancellationToken);
	}

	/// <summary>
	/// Groups the matching rows by branch and keeps each group's highest version, so rows (b1,v3),
	/// (b1,v5) and (b2,v4) give {1: 5, 2: 4}; requested branches that have no rows are absent from
	/// the result.
	/// </summary>
	public Task<Dictionary<int, int>> GetBranchVersionAsync(IEnumerable<int> branchIds, CancellationToken cancellationToken)
	{
		return QueryInternal()
			.Where(x => branchIds.Contains(x.BranchId))
			.GroupBy(x => x.BranchId)
			.ToDictionaryAsync(x => x.Key, x => x.Max(y => y.Version), cancellationToken);
	}

	/// <summary>
	/// Uses the same grouping with no branch filter, covering every branch that has a reference.
	/// </summary>
	public Task<Dictionary<int, int>> GetBranchVersionAsync(CancellationToken cancellationToken)
	{
		return QueryInternal()
			.GroupBy(x => x.BranchId)
			.ToDictionaryAsync(x => x.Key, x => x.Max(y => y.Version), cancellationToken);
	}


	/// <summary>
	/// Synchronous twin of the single-branch lookup, with the same exception on an empty branch.
	/// </summary>
	public int GetBranchVersion(int branchId)
	{
		return Query()
			.Where(x => x.BranchId == branchId)
			.Max(x => x.Version);
	}

	/// <summary>
	/// Returns the branch of the highest-versioned row, or 0 when there are no rows.
	/// </summary>
	public Task<int> GetBranchWithMaxVersionAsync(CancellationToken cancellationToken)
	{
		return Query()
			.OrderByDescending(x => x.Version)
			.Select(x => x.BranchId)
			.FirstOrDefaultAsync(cancellationToken);
	}

	public Task<List<int>> GetAllAsync(int branchId, CancellationToken cancellationToken)
	{
		return Query()
			.Where(x => x.BranchId == branchId)
			.Select(x => x.Version)
			.ToListAsync(cancellationToken);
	}

	public VersionBranchReference Create(StorageVersionManager version, Branch branch)
	{
		return Create(0, 0, version, branch);
	}

	/// <summary>
	/// Yields 0 when no row has that version.
	/// </summary>
	public int GetMaxVersionBranchId(int maxVersion)
	{
		return QueryInternal(version: maxVersion).Select(x => x.BranchId).FirstOrDefault();
	}

	public HashSet<int> GetVersionsByBranchId(int branchId)
	{
		var queryResult = QueryInternal(branchId: branchId).Select(x => x.Version);
		return queryResult.ToHashSet();
	}

	/// <summary>
	/// The upper bound is inclusive.
	/// </summary>
	public List<int> GetBranchVersions(int branchId, int maxVersion)
	{
		var queryResult = QueryInternal(branchId: branchId).Where(x => x.Version <= maxVersion).Select(x => x.Version);
		return queryResult.ToList();
	}
}
