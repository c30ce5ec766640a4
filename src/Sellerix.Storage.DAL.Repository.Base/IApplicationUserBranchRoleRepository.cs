/*
 * Declares the repository of users' branch roles, handed out by the libraries like every
 * IStorageRepository. It has two Create forms and a create-or-update in an obsolete synchronous
 * form and an asynchronous one. It also has a filtered query, which is obsolete too.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base
{
    /// <summary>The roles of the application's users on the branches.</summary>
    public interface IApplicationUserBranchRoleRepository : IStorageRepository
    {
        /// <summary>
        /// Unlike CreateOrUpdate, this form requires the name and a role.
        /// </summary>
        ApplicationUserBranchRole Create(int branchId, string applicationUserId, string applicationUserName, BranchRole role);

        /// <summary>
        /// Calling an obsolete member still compiles but raises a warning at each call site. The
        /// async form takes the same arguments plus a nullable token.
        /// </summary>
        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        ApplicationUserBranchRole CreateOrUpdate(int branchId, string applicationUserId, string? applicationUserName = null, BranchRole? roles = null);

        Task<ApplicationUserBranchRole> CreateOrUpdateAsync(int branchId, string applicationUserId, string? applicationUserName = null, BranchRole? roles = null, CancellationToken? cancellationToken = null);

        [Obsolete("Please move all query logic to partial Repository file")]
        IQueryable<ApplicationUserBranchRole> Query(int? branchId = null, string? applicationUserId = null, string? applicationUserName = null, BranchRole? roles = null);

        /// <summary>
        /// The short form takes only the branch and user ids, with no name or role.
        /// </summary>
        ApplicationUserBranchRole Create(int branchId, string userId);
    }
}
