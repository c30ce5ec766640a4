/*
 * Declares the repository of game-user-to-branch rows, keyed by the numeric user id alone. It
 * offers Create with every value, a create-or-update by user id in an obsolete synchronous form
 * and an asynchronous one, and an obsolete filtered query. Types are written as System.Int64 and
 * System.Int32, which are long and int.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base
{
    public interface IGameUserBranchOldRepository : IStorageRepository
    {
        GameUserBranch Create(System.Int64 userId, System.Int32 branchId, System.Int32 created, Branch? branch = null);

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        GameUserBranch CreateOrUpdate(System.Int64 userId, System.Int32? branchId = default, System.Int32? created = default, Branch? branch = null);

        Task<GameUserBranch> CreateOrUpdateAsync(System.Int64 userId, System.Int32? branchId = default, System.Int32? created = default, Branch? branch = null, CancellationToken? cancellationToken = default);

        [Obsolete("Please move all query logic to partial Repository file")]
        IQueryable<GameUserBranch> Query(System.Int64? userId = default, System.Int32? branchId = default, System.Int32? created = default);
    }
}
