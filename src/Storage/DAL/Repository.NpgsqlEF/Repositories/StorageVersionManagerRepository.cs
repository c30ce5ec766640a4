/*
 * Persists and looks up StorageVersionManager rows through an EF Core context, building on a base
 * repository that supplies Add, DbSet and the find-or-create helpers. Creation wraps a new entity
 * in Add, while the create-or-update methods fetch or create by integer id and then apply Update,
 * always passing storageBranches as null. Reads are built from QueryInternal, whose optional
 * filters narrow the set, and the version helpers then project ids from it.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Common;
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class StorageVersionManagerRepository : BaseRepository<StorageVersionManager, int>, IStorageVersionManagerRepository
{
	public StorageVersionManagerRepository(StorageNpgsqlEFContext dbContext) : base(dbContext)
	{
	}

	public StorageVersionManager Create(Guid userId, int created, string reason, ICollection<StoragePair>? storagePairs = null, ICollection<VersionBranchReference>? versionBranchReferences = null)
	{
		return Add(new StorageVersionManager(userId, created, reason, storagePairs, versionBranchReferences, storageBranches: null));
	}

	protected override StorageVersionManager CreateDefault(int id)
	{
		return Add(new StorageVersionManager());
	}

	[Obsolete("Please use 'CreateOrUpdateAsync'")]
	public StorageVersionManager CreateOrUpdate(int id, Guid? userId = null, int? created = null, string? reason = null, ICollection<StoragePair>? storagePairs = null, ICollection<VersionBranchReference>? versionBranchReferences = null)
	{
		var entry = FindOrCreate(id);
		entry.Update(userId, created, reason, storagePairs, versionBranchReferences, storageBranches: null);
		return entry;
	}

	public async Task<StorageVersionManager> CreateOrUpdateAsync(int id, Guid? userId = null, int? created = null, string? reason = null, ICollection<StoragePair>? storagePairs = null, ICollection<VersionBranchReference>? versionBranchReferences = null, CancellationToken? cancellationToken = null)
	{
		var entry = await FindOrCreateAsync(id, cancellationToken);
		entry.Update(userId, created, reason, storagePairs, versionBranchReferences, storageBranches: null);
		return entry;
	}

	/// <summary>
	/// Each non-null argument adds one Where, so filters combine with AND and an all-null call
	/// yields the whole set; a null reason means no reason filter, not a match on rows whose reason
	/// is null.
	/// </summary>
	private IQueryable<StorageVersionManager> QueryInternal(int? id = null, Guid? userId = null, int? created = null, string? reason = null)
	{
		var query = DbSet as IQueryable<StorageVersionManager>;

		if (id is not null)
		{
			query = query.Where(entry => entry.Id == id.Value);
		}

		if (userId is not null)
		{
			query = query.Where(entry => entry.UserId == userId);
		}

		if (created is not null)
		{
			query = query.Where(entry => entry.Created == created.Value);
		}

		if (reason is not null)
		{
			query = query.Where(entry => entry.Reason == reason);
		}
		return query;
	}

	[Obsolete("Please move all query logic to partial Repository file")]
	public IQueryable<StorageVersionManager> Query(int? id = null, Guid? userId = null, int? created = null, string? reason = null)
	{
		return QueryInternal(id, userId, created, reason);
	}

	/// <summary>
	/// Supplies the primary-key match as an expression rather than a delegate so it can be
	/// translated into SQL.
	/// </summary>
	protected override System.Linq.Expressions.Expression<Func<StorageVersionManager, bool>> ByPk(int id)
	{
		return (x) => x.Id == id;
	}

	public StorageVersionManager Create(Guid userId, string reason)
	{
		// Stamps the entry with CustomDate.Now as its created value and attaches no pairs or
		// branch references.
		return Create(userId, CustomDate.Now, reason, storagePairs: null, versionBranchReferences: null);
	}

	public Task<List<int>> GetAllIdsAsync(CancellationToken cancellationToken)
	{
		return Query()
			.Select(x => x.Id)
			.ToListAsync(cancellationToken);
	}

	/// <summary>
	/// The highest id is taken as the latest version, so ids 1, 4 and 9 give 9; with no rows,
	/// FirstOrDefault on an int yields 0.
	/// </summary>
	public int GetLastVersion()
	{
		return Query()
			.OrderByDescending(x => x.Id)
			.Select(x => x.Id)
			.FirstOrDefault();
	}
}
