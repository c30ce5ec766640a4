/*
 * Each link is keyed by a version number and a branch id. The two navigation properties can be
 * attached without changing those ids.
 */
namespace Sellerix.Storage.DAL.Models;

/// <summary>Ties a storage version to a branch.</summary>
public class VersionBranchReference
{
    /// <summary>
    /// Only the key values are set here; both navigations stay null.
    /// </summary>
    public VersionBranchReference(int version, int branchId)
    {
        Version = version;
        BranchId = branchId;
    }

    public VersionBranchReference(int version, int branchId, StorageVersionManager? storageVersionManagers, Branch? branch)
        : this(version, branchId)
    {
        StorageVersionManagers = storageVersionManagers;
        Branch = branch;
    }

    public int Version { get; set; }
    public int BranchId { get; set; }

    public StorageVersionManager? StorageVersionManagers { get; set; }
    public Branch? Branch { get; set; }

    /// <summary>
    /// Update cannot move a link to another version or branch; only the navigations change.
    /// </summary>
    public void Update(StorageVersionManager? storageVersionManagers = null, Branch? branch = null)
    {
        StorageVersionManagers = storageVersionManagers ?? StorageVersionManagers;
        Branch = branch ?? Branch;
    }
}
