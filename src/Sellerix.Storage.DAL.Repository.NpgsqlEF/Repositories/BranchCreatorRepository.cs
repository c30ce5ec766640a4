/*
 * Stores and looks up records that tie a branch id to a creator Guid, with an int created value
 * and an optional Branch, keyed by the pair of branch id and creator id. Creation wraps a new
 * BranchCreator in Add. Create-or-update passes the key pair to FindOrCreate or FindOrCreateAsync
 * and applies Update to the returned entity. Queries add optional equality filters over DbSet.
 */
using Sellerix.Common;
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    /// <inheritdoc cref="IBranchCreatorRepository"/>
    public class BranchCreatorRepository : BaseRepository<BranchCreator, int, Guid>, IBranchCreatorRepository
    {
        public BranchCreatorRepository(StorageNpgsqlEFContext dbContext) : base(dbContext) { }

        public BranchCreator Create(int branchId, Guid creatorId, int created, Branch? branch = null)
        {
            return Add(new BranchCreator(branchId, creatorId, created, branch));
        }

        /// <summary>
        /// Builds the entity from the two key values only, without a created value or a Branch.
        /// </summary>
        protected override BranchCreator CreateDefault(int branchId, Guid creatorId)
        {
            return Add(new BranchCreator(branchId, creatorId));
        }

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        public BranchCreator CreateOrUpdate(int branchId, Guid creatorId, int? created = null, Branch? branch = null)
        {
            // Update acts on the tracked entity in memory; this method does not save the context.
            var branchCreator = FindOrCreate(branchId, creatorId);
            branchCreator.Update(created, branch);
            return branchCreator;
        }

        public async Task<BranchCreator> CreateOrUpdateAsync(int branchId, Guid creatorId, int? created = null, Branch? branch = null, CancellationToken? cancellationToken = null)
        {
            var branchCreator = await FindOrCreateAsync(branchId, creatorId, cancellationToken);

            branchCreator.Update(created, branch);

            return branchCreator;
        }


        /// <summary>
        /// Arguments left null add no filter, and the given ones are combined with AND. creatorId
        /// is compared as a nullable Guid, which matches the same rows as comparing its Value,
        /// since HasValue is already true.
        /// </summary>
        private IQueryable<BranchCreator> QueryInternal(int? branchId = null, Guid? creatorId = null, int? created = null)
        {
            IQueryable<BranchCreator> query = DbSet;
            if (branchId.HasValue)
            {
                query = query.Where(entry => entry.BranchId == branchId.Value);
            }
            if (creatorId.HasValue)
            {
                query = query.Where(entry => entry.CreatorId == creatorId);
            }
            if (created.HasValue)
            {
                query = query.Where(entry => entry.Created == created.Value);
            }
            return query;
        }

        [Obsolete("Please move all query logic to partial Repository file")]
        public IQueryable<BranchCreator> Query(int? branchId = null, Guid? creatorId = null, int? created = null)
        {
            return QueryInternal(branchId, creatorId, created);
        }
        /// <summary>
        /// The predicate matches both parts of the composite key together.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<BranchCreator, bool>> ByPk(int branchId, Guid creatorId)
        {
            return x => x.BranchId == branchId && x.CreatorId == creatorId;
        }

        /// <summary>
        /// Passes 0 for branchId and CustomDate.Now for created, along with the given Branch object
        /// and user id.
        /// </summary>
        public BranchCreator Create(Guid userId, Branch branch)
        {
            return Create(0, userId, CustomDate.Now, branch);
        }

    }
}
