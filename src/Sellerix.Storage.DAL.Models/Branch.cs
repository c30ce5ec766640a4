/*
 * Models a branch: an optional parent, a name, flags, integer times, and collections of the rows
 * that hang off it. The full constructor and later edits both go through Update, which writes only
 * non-null arguments. On a fresh object, that leaves a null argument's property at its default.
 */
namespace Sellerix.Storage.DAL.Models;

public class Branch
{
    /// <summary>
    /// Leaves every value at its default: Id 0, null for the optional values, and empty
    /// collections.
    /// </summary>
    public Branch()
    {
    }

    /// <summary>
    /// Delegates to Update, so parentBranch and versionBranchReferences replace the defaults only
    /// when given.
    /// </summary>
    public Branch(int? parentId, string? name, bool isActive, int created, int updated, string? colorIndex, string? tags,
        BranchType branchType, int? deletedAt, Guid? deletedBy, Branch? parentBranch = null,
        ICollection<VersionBranchReference>? versionBranchReferences = null)
        => Update(parentId, name, isActive, created, updated, colorIndex, tags, branchType, deletedAt, deletedBy, parentBranch,
            versionBranchReferences);

    public int Id { get; set; }
    public int? ParentId { get; set; }
    public string? Name { get; set; }
    public bool IsActive { get; set; }
    public int Created { get; set; }
    public int Updated { get; set; }
    public string? ColorIndex { get; set; }
    public string? Tags { get; set; }
    public BranchType BranchType { get; set; }
    public int? DeletedAt { get; set; }
    public Guid? DeletedBy { get; set; }

    public Branch? ParentBranch { get; set; }
    /// <summary>
    /// Each collection starts as an empty list, so none is null after construction unless later set
    /// to null.
    /// </summary>
    public ICollection<Branch> ChildrenBranches { get; set; } = new List<Branch>();
    public ICollection<BranchCreator> BranchCreators { get; set; } = new List<BranchCreator>();
    public ICollection<GameUserBranch> GameUserBranches { get; set; } = new List<GameUserBranch>();
    public ICollection<VersionBranchReference> VersionBranchReferences { get; set; } = new List<VersionBranchReference>();
    public ICollection<ApplicationUserBranchRole> ApplicationUserBranchRoles { get; set; } = new List<ApplicationUserBranchRole>();
    public ICollection<StorageVersionManager> Versions { get; set; } = new List<StorageVersionManager>();

    /// <summary>Sets each value that is given; a null argument leaves its property as it is.</summary>
    public void Update(int? parentId = null, string? name = null, bool? isActive = null, int? created = null, int? updated = null,
        string? colorIndex = null, string? tags = null, BranchType? branchType = null, int? deletedAt = null, Guid? deletedBy = null,
        Branch? parentBranch = null, ICollection<VersionBranchReference>? versionBranchReferences = null)
    {
        // Null means keep. Update(deletedAt: null) on a branch with DeletedAt 5 leaves it at 5, so
        // ParentId, DeletedAt and the other nullable values cannot be reset to null here.
        ParentId = parentId ?? ParentId;
        Name = name ?? Name;
        IsActive = isActive ?? IsActive;
        Created = created ?? Created;
        Updated = updated ?? Updated;
        ColorIndex = colorIndex ?? ColorIndex;
        Tags = tags ?? Tags;
        BranchType = branchType ?? BranchType;
        DeletedAt = deletedAt ?? DeletedAt;
        DeletedBy = deletedBy ?? DeletedBy;
        // ParentBranch and ParentId are written independently, so setting one here does not change
        // the other.
        ParentBranch = parentBranch ?? ParentBranch;
        // Replaces the whole collection reference rather than adding to the current one.
        VersionBranchReferences = versionBranchReferences ?? VersionBranchReferences;
    }
}
