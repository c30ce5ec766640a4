/*
 * Ties a game user, by numeric id, to a branch, with the user id as the key. Only the constructors
 * set that key, while Update replaces the branch id, time and navigation whenever given non-null
 * values.
 */
namespace Sellerix.Storage.DAL.Models;

public class GameUserBranch
{
    /// <summary>
    /// Sets only the key; BranchId and Created stay 0 and Branch stays null.
    /// </summary>
    public GameUserBranch(long userId)
    {
        UserId = userId;
    }

    public GameUserBranch(long userId, int branchId, int created, Branch? branch) : this(userId)
    {
        BranchId = branchId;
        Created = created;
        Branch = branch;
    }

    public long UserId { get; set; }
    public int BranchId { get; set; }
    public int Created { get; set; }

    public Branch? Branch { get; set; }

    public void Update(int? branchId = null, int? created = null, Branch? branch = null)
    {
        BranchId = branchId ?? BranchId;
        Created = created ?? Created;
        Branch = branch ?? Branch;
    }
}
