/*
 * Declares the repository of version-to-branch links, keyed by version number and branch id. It
 * creates links from ids or from the two objects. It reads a branch's version, version lists
 * bounded by a starting or maximum number, and branch ids for a version, some of them in both
 * synchronous and async forms.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base;

/// <summary>Which storage versions belong to which branch.</summary>
public interface IVersionBranchReferenceRepository : IStorageRepository
{
	/// <summary>
	/// Takes the two key numbers, with the objects as optional extras.
	/// </summary>
	VersionBranchReference Create(int version, int branchId, StorageVersionManager? storageVersionManagers = null, Branch? branch = null);

	[Obsolete("Please use 'CreateOrUpdateAsync'")]
	VersionBranchReference CreateOrUpdate(int version, int branchId, StorageVersionManager? storageVersionManagers = null, Branch? branch = null);

	Task<VersionBranchReference> CreateOrUpdateAsync(int version, int branchId, StorageVersionManager? storageVersionManagers = null, Branch? branch = null, CancellationToken? cancellationToken = null);

	[Obsolete("Please move all query logic to partial Repository file")]
	IQueryable<VersionBranchReference> Query(int? version = null, int? branchId = null);

	Task<List<int>> GetVersions(int branchId, int fromVersion, CancellationToken cancellationToken);
	/// <summary>
	/// GetBranchVersionAsync has three overloads. The single-branch form returns an int, while the
	/// forms for a set of branch ids or for no filter return Dictionary&lt;int, int&gt;.
	/// </summary>
	Task<int> GetBranchVersionAsync(int branchId, CancellationToken cancellationToken);
	Task<Dictionary<int, int>> GetBranchVersionAsync(IEnumerable<int> branchIds, CancellationToken cancellationToken);
	Task<Dictionary<int, int>> GetBranchVersionAsync(CancellationToken cancellationToken);
	/// <summary>
	/// The synchronous single-branch form; the example reads a version with it and then fetches key
	/// 42 at that version.
	/// </summary>
	int GetBranchVersion(int branchId);
	Task<int> GetBranchWithMaxVersionAsync(CancellationToken cancellationToken);
	Task<List<int>> GetAllAsync(int branchId, CancellationToken cancellationToken);
	/// <summary>
	/// Takes the objects rather than ids; the example calls it before saving.
	/// </summary>
	VersionBranchReference Create(StorageVersionManager version, Branch branch);
	int GetMaxVersionBranchId(int maxVersion);
	/// <summary>
	/// Returns a HashSet, so its versions come back with no duplicates and in no set order.
	/// </summary>
	HashSet<int> GetVersionsByBranchId(int branchId);
	List<int> GetBranchVersions(int branchId, int maxVersion);
}
