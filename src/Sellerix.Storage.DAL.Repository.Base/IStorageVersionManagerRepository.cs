/*
 * Declares the repository of storage versions, each an identity Id with a user Guid, an integer
 * creation time and a reason. It creates versions either with every value or from just a user and
 * a reason. It keeps an obsolete create-or-update and query beside an async form, and reads all
 * ids and the last version number.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base;

/// <summary>The storage versions, each made by a user for a reason.</summary>
public interface IStorageVersionManagerRepository : IStorageRepository
{
	/// <summary>
	/// created is passed in here, while the two-argument Create at the end takes no time at all.
	/// </summary>
	StorageVersionManager Create(Guid userId, int created, string reason, ICollection<StoragePair>? storagePairs = null, ICollection<VersionBranchReference>? versionBranchReferences = null);

	[Obsolete("Please use 'CreateOrUpdateAsync'")]
	StorageVersionManager CreateOrUpdate(int id, Guid? userId = null, int? created = null, string? reason = null, ICollection<StoragePair>? storagePairs = null, ICollection<VersionBranchReference>? versionBranchReferences = null);

	Task<StorageVersionManager> CreateOrUpdateAsync(int id, Guid? userId = null, int? created = null, string? reason = null, ICollection<StoragePair>? storagePairs = null, ICollection<VersionBranchReference>? versionBranchReferences = null, CancellationToken? cancellationToken = null);

	[Obsolete("Please move all query logic to partial Repository file")]
	IQueryable<StorageVersionManager> Query(int? id = null, Guid? userId = null, int? created = null, string? reason = null);

	/// <summary>
	/// The form the example uses: a user Guid and a reason only.
	/// </summary>
	StorageVersionManager Create(Guid userId, string reason);
	Task<List<int>> GetAllIdsAsync(CancellationToken cancellationToken);
	/// <summary>
	/// Synchronous, returning a plain int rather than a task.
	/// </summary>
	int GetLastVersion();
}
