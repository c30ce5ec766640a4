/*
 * Models one storage version: who made it, when (as an integer), why, and the pairs, branch links
 * and branches that belong to it. The full constructor hands every argument to Update, whose
 * null-means-keep rule leaves any null collection as the empty list it starts with. Passing a
 * collection replaces the reference instead of merging into the current one.
 */
namespace Sellerix.Storage.DAL.Models;

public class StorageVersionManager
{
    public StorageVersionManager()
    {
    }

    public StorageVersionManager(Guid userId, int created, string? reason, ICollection<StoragePair>? storagePairs,
        ICollection<VersionBranchReference>? versionBranchReferences, ICollection<Branch>? storageBranches)
        => Update(userId, created, reason, storagePairs, versionBranchReferences, storageBranches);

    public int Id { get; set; }
    public Guid UserId { get; set; }
    public int Created { get; set; }
    public string? Reason { get; set; }

    public ICollection<StoragePair> StoragePairs { get; set; } = new List<StoragePair>();
    public ICollection<VersionBranchReference> VersionBranchReferences { get; set; } = new List<VersionBranchReference>();
    /// <summary>
    /// The storageBranches argument of the constructor and of Update ends up in this property,
    /// despite the different name.
    /// </summary>
    public ICollection<Branch> Branches { get; set; } = new List<Branch>();

    public void Update(Guid? userId = null, int? created = null, string? reason = null, ICollection<StoragePair>? storagePairs = null,
        ICollection<VersionBranchReference>? versionBranchReferences = null, ICollection<Branch>? storageBranches = null)
    {
        // userId is nullable here only so that null can mean keep. The UserId property, being a
        // Guid, can never be null.
        UserId = userId ?? UserId;
        Created = created ?? Created;
        Reason = reason ?? Reason;
        StoragePairs = storagePairs ?? StoragePairs;
        VersionBranchReferences = versionBranchReferences ?? VersionBranchReferences;
        Branches = storageBranches ?? Branches;
    }
}
