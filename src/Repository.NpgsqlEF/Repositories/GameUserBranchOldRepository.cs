/*
 * Data-access repository for GameUserBranch rows keyed by a single Int64 user id, built on the
 * shared BaseRepository over StorageNpgsqlEFContext. New rows go through Add. The upsert methods
 * fetch or create the row for a user id and then pass the optional fields to the entity's Update.
 * Queries start from DbSet and add optional equality filters, and ByPk supplies the key predicate
 * that the base class asks for.
 */
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.DAL.Repositories.Core.DbHelper;
using Sellerix.Storage.DAL.Repository.Base;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;
using Microsoft.EntityFrameworkCore;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    public  class GameUserBranchOldRepository : BaseRepository<GameUserBranch, System.Int64>, IGameUserBranchOldRepository
    {
        public GameUserBranchOldRepository(StorageNpgsqlEFContext dbContext)
            : base(dbContext)
        {
        }

        public GameUserBranch Create(System.Int64 userId, System.Int32 branchId, System.Int32 created, Branch? branch = null)
        {
            return Add(new GameUserBranch(userId, branchId, created, branch));
        }

        /// <summary>
        /// Base-class hook that builds an entity holding only the user id and registers it through
        /// Add, leaving the other fields as the key-only constructor sets them.
        /// </summary>
        protected override GameUserBranch CreateDefault(System.Int64 userId)
        {
            return Add(new GameUserBranch(userId));
        }

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        public GameUserBranch CreateOrUpdate(System.Int64 userId, System.Int32? branchId = default, System.Int32? created = default, Branch? branch = null)
        {
            var entry = FindOrCreate(userId);

            entry.Update(branchId, created, branch);
            return entry;
        }

        public async Task<GameUserBranch> CreateOrUpdateAsync(System.Int64 userId, System.Int32? branchId = default, System.Int32? created = default, Branch? branch = null, CancellationToken? cancellationToken = default)
        {
            // Async counterpart of CreateOrUpdate; the nullable token is passed unchanged to
            // FindOrCreateAsync.
            var entry = await FindOrCreateAsync(userId, cancellationToken);

            entry.Update(branchId, created, branch);
            return entry;
        }

        private IQueryable<GameUserBranch> QueryInternal(System.Int64? userId = default, System.Int32? branchId = default, System.Int32? created = default)
        {
            // Each non-null argument adds one equality Where, so the filters combine with AND, and
            // with all arguments null the whole set comes back unfiltered; for example, userId 7
            // with created 100 matches rows having both values, whatever their branch.
            IQueryable<GameUserBranch> query = DbSet;

            if (userId != null)
            {
                query = query.Where(entry => entry.UserId == userId.Value);
            }

            if (branchId != null)
            {
                query = query.Where(entry => entry.BranchId == branchId.Value);
            }

            if (created != null)
            {
                query = query.Where(entry => entry.Created == created.Value);
            }

            return query;
        }

        [Obsolete("Please move all query logic to partial Repository file")]
        public IQueryable<GameUserBranch> Query(System.Int64? userId = default, System.Int32? branchId = default, System.Int32? created = default)
        {
            return QueryInternal(userId, branchId, created);
        }

        protected override Expression<Func<GameUserBranch, bool>> ByPk(System.Int64 userId)
        {
            return x => x.UserId == userId;
        }
    }
}
