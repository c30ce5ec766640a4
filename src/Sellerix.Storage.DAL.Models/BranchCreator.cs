/*
 * Records that a user, identified by Guid, created a branch; the pair of ids is the key. Update
 * changes only the non-null time and navigation and leaves the key alone.
 */
namespace Sellerix.Storage.DAL.Models;

public class BranchCreator
{
    /// <summary>
    /// Sets only the key; Created stays 0 and Branch stays null until set.
    /// </summary>
    public BranchCreator(int branchId, Guid creatorId)
    {
        BranchId = branchId;
        CreatorId = creatorId;
    }

    public BranchCreator(int branchId, Guid creatorId, int created, Branch? branch) : this(branchId, creatorId)
    {
        Created = created;
        Branch = branch;
    }

    public int BranchId { get; set; }
    public Guid CreatorId { get; set; }
    public int Created { get; set; }

    public Branch? Branch { get; set; }

    public void Update(int? created = null, Branch? branch = null)
    {
        Created = created ?? Created;
        Branch = branch ?? Branch;
    }
}
