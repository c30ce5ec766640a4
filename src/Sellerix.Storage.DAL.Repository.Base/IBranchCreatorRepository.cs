/*
 * Declares the repository of branch creators, keyed by branch id and creator Guid. Create builds a
 * row either from all its values or from a user and a branch object. Create-or-update exists in an
 * obsolete synchronous form and an asynchronous one.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base
{
    /// <summary>The users who created the branches.</summary>
    public interface IBranchCreatorRepository : IStorageRepository
    {
        BranchCreator Create(int branchId, Guid creatorId, int created, Branch? branch = null);

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        BranchCreator CreateOrUpdate(int branchId, Guid creatorId, int? created = null, Branch? branch = null);

        Task<BranchCreator> CreateOrUpdateAsync(int branchId, Guid creatorId, int? created = null, Branch? branch = null, CancellationToken? cancellationToken = null);

        [Obsolete("Please move all query logic to partial Repository file")]
        IQueryable<BranchCreator> Query(int? branchId = null, Guid? creatorId = null, int? created = null);

        /// <summary>
        /// Takes the Branch object rather than its id, with the user Guid as creator.
        /// </summary>
        BranchCreator Create(Guid userId, Branch branch);
    }
}
