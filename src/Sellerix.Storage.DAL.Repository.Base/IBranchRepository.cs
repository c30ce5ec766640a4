/*
 * Declares the branch repository: creation, create-or-update by id, a filtered query, and reads of
 * branch ids, names, tags and counts. Of these, only the long synchronous CreateOrUpdate and Query
 * are marked obsolete. Deletion comes in two members: Delete, which takes the Guid of whoever
 * deletes, and RemoveBranchAsync, which takes only an id.
 */
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.DTO;

namespace Sellerix.Storage.DAL.Repository.Base;

public interface IBranchRepository : IStorageRepository
{
	/// <summary>
	/// Every value of a Branch is given explicitly; only the parent object and the version links
	/// are optional.
	/// </summary>
	Branch Create(int? parentId, string name, bool isActive, int created, int updated, string colorIndex, string tags,
		BranchType branchType, int? deletedAt, Guid? deletedBy, Branch parentBranch = null,
		ICollection<VersionBranchReference> versionBranchReferences = null);

	/// <summary>
	/// Obsolete: each call warns at compile time. CreateOrUpdateAsync below takes the same
	/// arguments plus a nullable token.
	/// </summary>
	[Obsolete("Please use 'CreateOrUpdateAsync'")]
	Branch CreateOrUpdate(int id, int? parentId = null, string name = null, bool? isActive = null, int? created = null,
		int? updated = null, string colorIndex = null, string tags = null, BranchType? branchType = null, int? deletedAt = null,
		Guid? deletedBy = null, Branch parentBranch = null, ICollection<VersionBranchReference> versionBranchReferences = null);

	Task<Branch> CreateOrUpdateAsync(int id, int? parentId = null, string name = null, bool? isActive = null, int? created = null,
		int? updated = null, string colorIndex = null, string tags = null, BranchType? branchType = null, int? deletedAt = null,
		Guid? deletedBy = null, Branch parentBranch = null, ICollection<VersionBranchReference> versionBranchReferences = null,
		CancellationToken? cancellationToken = null);

	[Obsolete("Please move all query logic to partial Repository file")]
	IQueryable<Branch> Query(int? id = null, int? parentId = null, string name = null, bool? isActive = null, int? created = null,
		int? updated = null, string colorIndex = null, string tags = null, BranchType? branchType = null, int? deletedAt = null,
		Guid? deletedBy = null);

	/// <summary>
	/// Takes a tags string and returns ids only, not Branch objects.
	/// </summary>
	Task<List<int>> GetActiveBranchesIdsByTag(string tags, CancellationToken cancellationToken);
	Task<List<Branch>> GetAllAsync(CancellationToken cancellationToken);
	Task<List<int>> GetActiveBranchIds(CancellationToken cancellationToken);
	Task<List<Branch>> GetActiveBranches(CancellationToken cancellationToken);
	/// <summary>
	/// GetNamesAsync and GetTagsAsync return DTO lists rather than Branch entities and both take an
	/// activeOnly flag.
	/// </summary>
	Task<List<BranchNameDTO>> GetNamesAsync(bool activeOnly, CancellationToken cancellationToken);
	Task<List<BranchTagsDTO>> GetTagsAsync(bool activeOnly, CancellationToken cancellationToken);
	/// <summary>
	/// A synchronous read by id; the example uses it from a second library to read a saved branch's
	/// name.
	/// </summary>
	string GetName(int branchId);
	Task<int> GetCountAsync(CancellationToken cancellationToken);
	/// <summary>
	/// This four-argument create-or-update is not obsolete. A call such as CreateOrUpdate(0,
	/// "example", "demo", true) binds here, since a string cannot be the int? parentId of the
	/// obsolete overload.
	/// </summary>
	Branch CreateOrUpdate(int id, string name, string tags, bool isActive);
	/// <summary>
	/// The Guid has the same type as Branch.DeletedBy.
	/// </summary>
	void Delete(int branchId, Guid deletedBy);
	Task<int> GetMainId(CancellationToken cancellationToken);
	Task RemoveBranchAsync(int branchId);
}
