/*
 * Manages Branch rows through an EF Core context, on top of a generic base repository that
 * supplies Add, FindOrCreate, RemoveAsync and the DbSet. Writes either construct a new Branch or
 * load or create one by id and pass every argument to its Update method. Most reads go through
 * QueryInternal, which builds the filter from whichever arguments are given, while others query
 * the repository directly, often without tracking. Deletion comes in two forms: Delete marks a
 * branch inactive and stamps when and by whom, while RemoveBranchAsync reattaches the branch's
 * children to its parent and then removes the row.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Common;
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.DTO;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class BranchRepository : BaseRepository<Branch, int>, IBranchRepository
{
	public BranchRepository(StorageNpgsqlEFContext dbContext) : base(dbContext)
	{
	}

	public Branch Create(
		int? parentId,
		string name,
		bool isActive,
		int created,
		int updated,
		string colorIndex,
		string tags,
		BranchType branchType,
		int? deletedAt,
		Guid? deletedBy,
		Branch parentBranch = null,
		ICollection<VersionBranchReference> versionBranchReferences = null)
		=> Add(new Branch(
			parentId: parentId,
			name: name,
			isActive: isActive,
			created: created,
			updated: updated,
			colorIndex: colorIndex,
			tags: tags,
			branchType: branchType,
			deletedAt: deletedAt,
			deletedBy: deletedBy,
			parentBranch: parentBranch,
			versionBranchReferences: versionBranchReferences));

	/// <summary>
	/// Builds and adds an empty Branch; the id argument is not applied to the new entity.
	/// </summary>
	protected override Branch CreateDefault(int id) => Add(new Branch());

	[Obsolete("Please use 'CreateOrUpdateAsync'")]
	public Branch CreateOrUpdate(
		int id,
		int? parentId = null,
		string name = null,
		bool? isActive = null,
		int? created = null,
		int? updated = null,
		string colorIndex = null,
		string tags = null,
		BranchType? branchType = null,
		int? deletedAt = null,
		Guid? deletedBy = null,
		Branch parentBranch = null,
		ICollection<VersionBranchReference> versionBranchReferences = null)
	{
		Branch e = FindOrCreate(id);
		e.Update(
			parentId: parentId,
			name: name,
			isActive: isActive,
			created: created,
			updated: updated,
			colorIndex: colorIndex,
			tags: tags,
			branchType: branchType,
			deletedAt: deletedAt,
			deletedBy: deletedBy,
			parentBranch: parentBranch,
			versionBranchReferences: versionBranchReferences);
		return e;
	}

	public async Task<Branch> CreateOrUpdateAsync(
		int id,
		int? parentId = null,
		string name = null,
		bool? isActive = null,
		int? created = null,
		int? updated = null,
		string colorIndex = null,
		string tags = null,
		BranchType? branchType = null,
		int? deletedAt = null,
		Guid? deletedBy = null,
		Branch parentBranch = null,
		ICollection<VersionBranchReference> versionBranchReferences = null,
		CancellationToken? cancellationToken = null)
	{
		// The loaded or newly added entity is changed in memory and returned; this method itself
		// makes no save call.
		Branch e = await FindOrCreateAsync(id, cancellationToken);
		e.Update(
			parentId: parentId,
			name: name,
			isActive: isActive,
			created: created,
			updated: updated,
			colorIndex: colorIndex,
			tags: tags,
			branchType: branchType,
			deletedAt: deletedAt,
			deletedBy: deletedBy,
			parentBranch: parentBranch,
			versionBranchReferences: versionBranchReferences);
		return e;
	}

	/// <summary>
	/// Each argument that is given adds one equality Where, and the conditions combine as AND; null
	/// arguments add nothing, so a call with no arguments returns the whole DbSet. For example,
	/// isActive true with tags "a" selects active rows whose Tags equal "a". A null argument cannot
	/// select null columns, so parentId null does not pick out root branches.
	/// </summary>
	private IQueryable<Branch> QueryInternal(
		int? id = null,
		int? parentId = null,
		string name = null,
		bool? isActive = null,
		int? created = null,
		int? updated = null,
		string colorIndex = null,
		string tags = null,
		BranchType? branchType = null,
		int? deletedAt = null,
		Guid? deletedBy = null)
	{
		IQueryable<Branch> result = DbSet;
		if (id.HasValue)
		{
			result = result.Where(entry => entry.Id == id.Value);
		}

		if (parentId.HasValue)
		{
			result = result.Where(entry => entry.ParentId == parentId);
		}

		if (name != null)
		{
			result = result.Where(entry => entry.Name == name);
		}

		if (isActive.HasValue)
		{
			result = result.Where(entry => entry.IsActive == isActive.Value);
		}

		if (created.HasValue)
		{
			result = result.Where(entry => entry.Created == created.Value);
		}

		if (updated.HasValue)
		{
			result = result.Where(entry => entry.Updated == updated.Value);
		}

		if (colorIndex != null)
		{
			result = result.Where(entry => entry.ColorIndex == colorIndex);
		}

		if (tags != null)
		{
			result = result.Where(entry => entry.Tags == tags);
		}

		if (deletedAt.HasValue)
		{
			result = result.Where(entry => entry.DeletedAt == deletedAt);
		}

		if (deletedBy.HasValue)
		{
			result = result.Where(entry => entry.DeletedBy == deletedBy);
		}

		if (branchType.HasValue)
		{
			result = result.Where(entry => entry.BranchType == branchType);
		}

		return result;
	}

	[Obsolete("Please move all query logic to partial Repository file")]
	public IQueryable<Branch> Query(
		int? id = null,
		int? parentId = null,
		string name = null,
		bool? isActive = null,
		int? created = null,
		int? updated = null,
		string colorIndex = null,
		string tags = null,
		BranchType? branchType = null,
		int? deletedAt = null,
		Guid? deletedBy = null)
		=> QueryInternal(
			id: id,
			parentId: parentId,
			name: name,
			isActive: isActive,
			created: created,
			updated: updated,
			colorIndex: colorIndex,
			tags: tags,
			branchType: branchType,
			deletedAt: deletedAt,
			deletedBy: deletedBy);

	/// <summary>
	/// Kept as an expression tree so EF can translate the key comparison into SQL.
	/// </summary>
	protected override System.Linq.Expressions.Expression<Func<Branch, bool>> ByPk(int id) => x => x.Id == id;

	/// <summary>
	/// Excludes soft-deleted rows as well as inactive ones.
	/// </summary>
	public Task<List<int>> GetActiveBranchesIdsByTag(string tags, CancellationToken cancellationToken)
	{

		IQueryable<Branch> query = QueryInternal(isActive: true)
			.Where(x => !x.DeletedAt.HasValue); //possible deleted

		// A null or empty tags argument matches branches whose Tags are null or empty. Otherwise
		// both sides are lowercased and the whole string must match, so "North" matches "north"
		// but not "north,south".
		query = string.IsNullOrEmpty(tags) ?
			query.Where(x => string.IsNullOrEmpty(x.Tags)) :
			query.Where(x => x.Tags.ToLower() == tags.ToLower());

		return query.Select(x => x.Id).ToListAsync(cancellationToken);
	}

	/// <summary>
	/// Untracked, so edits to the returned entities are not picked up by this context.
	/// </summary>
	public Task<List<Branch>> GetAllAsync(CancellationToken cancellationToken)
		=> this.AsNoTracking().OrderBy(x=>x.Name).ToListAsync(cancellationToken);
	
	/// <summary>
	/// Only IsActive is tested here; DeletedAt is not checked.
	/// </summary>
	public Task<List<int>> GetActiveBranchIds(CancellationToken cancellationToken)
		=> QueryInternal(isActive: true).Select(x => x.Id).ToListAsync(cancellationToken);
	
	public Task<List<Branch>> GetActiveBranches(CancellationToken cancellationToken)
		=> QueryInternal(isActive: true).ToListAsync(cancellationToken);

	/// <summary>
	/// Soft-deleted branches are always left out, and activeOnly also drops inactive ones.
	/// Projecting to the DTO means only Id and Name are read.
	/// </summary>
	public Task<List<BranchNameDTO>> GetNamesAsync(bool activeOnly, CancellationToken cancellationToken)
	{
		IQueryable<Branch> query = this.AsNoTracking().Where(x => x.DeletedAt == null);
		if (activeOnly)
		{
			query = query.Where(x => x.IsActive);
		}
		
		return query.OrderBy(x => x.Name).Select(x => new BranchNameDTO() { Id=x.Id, Name=x.Name }).ToListAsync(cancellationToken);
	}

	public Task<List<BranchTagsDTO>> GetTagsAsync(bool activeOnly, CancellationToken cancellationToken)
	{
		// Null Tags are skipped but empty strings pass. The results are not sorted.
		IQueryable<Branch> query = this.AsNoTracking().Where(x => x.DeletedAt == null && x.Tags!=null);
		if (activeOnly)
		{
			query = query.Where(x => x.IsActive);
		}

		return query.Select(x => new BranchTagsDTO() { Id = x.Id, Tags = x.Tags } ).ToListAsync(cancellationToken);
	}

	/// <summary>
	/// Runs synchronously and returns null when no branch has this id.
	/// </summary>
	public string GetName(int branchId) => this.Where(x => x.Id == branchId).Select(x => x.Name).FirstOrDefault();

	/// <summary>
	/// Counts branches that are not soft-deleted, including inactive ones.
	/// </summary>
	public Task<int> GetCountAsync(CancellationToken cancellationToken) => this.Where(x => x.DeletedAt == null).CountAsync(cancellationToken);

	/// <summary>
	/// A positive id leaves created as null, while id 0 or less stamps Created with the current
	/// time. Updated is always stamped, and every other field is passed as null.
	/// </summary>
	public Branch CreateOrUpdate(
		int id,
		string name,
		string tags,
		bool isActive)
		=> CreateOrUpdate(id: id,
			parentId: null,
			name: name,
			isActive: isActive,
			created: id > 0 ? null : CustomDate.Now,
			updated: CustomDate.Now,
			colorIndex: null,
			tags: tags,
			branchType: null,
			deletedAt: null,
			deletedBy: null,
			parentBranch: null,
			versionBranchReferences: null
		);

	/// <summary>
	/// A soft delete done through the upsert path: it sets the branch inactive and records the time
	/// and the user, and the row stays in place.
	/// </summary>
	public void Delete(int branchId, Guid deletedBy)
		=> CreateOrUpdate(
			id: branchId,
			isActive: false,
			deletedAt: CustomDate.Now,
			deletedBy: deletedBy
		);

	/// <summary>
	/// The main branch is the one with no parent. SingleAsync throws if there is no such row or
	/// more than one.
	/// </summary>
	public async Task<int> GetMainId(CancellationToken cancellationToken)
		=> await this.Where(x => x.ParentId == null).Select(x => x.Id).SingleAsync(cancellationToken);

	public async Task RemoveBranchAsync(int branchId)
	{ 
		// Read first so that its ParentId can be handed on to the children.
		Branch actualBranch = await QueryInternal(id: branchId).FirstOrDefaultAsync();
		// Reattaches each direct child to the removed branch's parent, so for A→B→C, removing B
		// leaves C under A. The entities are changed in tracked memory only.
		await QueryInternal(parentId: branchId).ForEachAsync(b => b.ParentId = actualBranch.ParentId);
		await RemoveAsync(branchId);
	}
}
