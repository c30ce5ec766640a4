/*
 * Holds one application user's roles on one branch, keyed by the branch id and the user's string
 * id. Update overwrites only the arguments that are not null. The name and roles can therefore be
 * changed but never cleared back to null through it.
 */
namespace Sellerix.Storage.DAL.Models;

public class ApplicationUserBranchRole
{
    /// <summary>
    /// Roles defaults to default(BranchRole), which is 0 and matches no named member, since Read is
    /// 1.
    /// </summary>
    public ApplicationUserBranchRole(int branchId, string applicationUserId, string? applicationUserName = null, BranchRole roles = default)
    {
        BranchId = branchId;
        ApplicationUserId = applicationUserId;
        ApplicationUserName = applicationUserName;
        Roles = roles;
    }

    public int BranchId { get; set; }
    public string ApplicationUserId { get; set; }
    public string? ApplicationUserName { get; set; }
    public BranchRole Roles { get; set; }

    public void Update(string? applicationUserName = null, BranchRole? roles = null)
    {
        ApplicationUserName = applicationUserName ?? ApplicationUserName;
        Roles = roles ?? Roles;
    }
}
