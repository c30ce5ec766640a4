/*
 * Manages StorageUserBranchDefault records, one per user and branch pair, through an Entity
 * Framework DbSet. Reads go through Query, which filters the DbSet by optional user and branch
 * ids, or through QueryAdded, which filters the entities taken from Context.Added. FindAll checks
 * those pending entries before the database, so FindOrCreate and CreateOrUpdate reuse a record
 * already added in the same context instead of adding a second one. Add, Create and Remove only
 * change the DbSet, and no method here saves changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

using Sellerix.DAL.Repositories;

using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.Base;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    public class StorageUserBranchDefaultRepository : BaseRepository<StorageUserBranchDefault>, IStorageUserBranchDefaultRepository
    {
        #region any

        public bool Any(long userId, long branchId)
        {
            // Runs against the database only, so an entry added but not yet saved is not seen;
            // AnyAdded covers that case.
            return Query(userId, branchId).Any();
        }

        public Task<bool> AnyAsync(long userId, long branchId, CancellationToken? cancellationToken = default)
        {
            // A null token falls back to CancellationToken.None, so the query cannot be cancelled.
            return Query(userId, branchId).AnyAsync(cancellationToken ?? CancellationToken.None);
        }

        public bool AnyAdded(long userId, long branchId)
        {
            return QueryAdded(userId, branchId).Any();
        }

        #endregion

        #region count

        public int Count(long userId, long branchId)
        {
            return Query(userId, branchId).Count();
        }

        public Task<int> CountAsync(long userId, long branchId, CancellationToken? cancellationToken = default)
        {
            return Query(userId, branchId).CountAsync(cancellationToken ?? CancellationToken.None);
        }

        #endregion

        #region count

        /// <summary>
        /// With no filters this counts every row in the table.
        /// </summary>
        public int Count()
        {
            return Query().Count();
        }

        public Task<int> CountAsync(CancellationToken? cancellationToken = default)
        {
            return Query().CountAsync(cancellationToken ?? CancellationToken.None);
        }

        #endregion

        #region add

        public StorageUserBranchDefault Add(StorageUserBranchDefault entry)
        {
            return DbSet.Add(entry);
        }

        public void AddRange(IEnumerable<StorageUserBranchDefault> entries)
        {
            DbSet.AddRange(entries);
        }

        #endregion

        #region create

        public StorageUserBranchDefault Create(long userId, long branchId, StorageBranch storageBranch = null)
        {
            // Adds unconditionally, so calling it twice for the same pair stages two entries; use
            // FindOrCreate to avoid that.
            return Add(new StorageUserBranchDefault(userId, branchId));
        }

        public StorageUserBranchDefault CreateDefault(long userId, long branchId)
        {
            return Add(new StorageUserBranchDefault(userId, branchId));
        }

        /// <summary>
        /// Example: for user 5 and branch 7 with nothing stored or pending, FindOrCreate adds a new
        /// entry, then Update applies storageBranch to it; if one already exists, only Update runs.
        /// </summary>
        public StorageUserBranchDefault CreateOrUpdate(long userId, long branchId, StorageBranch storageBranch = null)
        {
            var entry = FindOrCreate(userId, branchId);

            entry.Update(storageBranch);

            return entry;
        }

        #endregion

        #region find

        public StorageUserBranchDefault Find(long userId, long branchId)
        {
            return Query(userId, branchId).FirstOrDefault();
        }

        public Task<StorageUserBranchDefault> FindAsync(long userId, long branchId, CancellationToken? cancellationToken = default)
        {
            return Query(userId, branchId).FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);
        }

        public StorageUserBranchDefault FindAdded(long userId, long branchId)
        {
            return QueryAdded(userId, branchId).FirstOrDefault();
        }

        public StorageUserBranchDefault FindAll(long userId, long branchId)
        {
            // Pending additions are checked first because a DbSet query does not return entities
            // that are added but unsaved.
            return FindAdded(userId, branchId) ?? Find(userId, branchId);
        }

        public StorageUserBranchDefault FindOrCreate(long userId, long branchId)
        {
            return FindAll(userId, branchId) ?? CreateDefault(userId, branchId);
        }

        #endregion

        #region query

        /// <summary>
        /// A null id skips that filter, so Query(5) returns user 5's entries for every branch. The
        /// result is still a deferred query that callers can compose further.
        /// </summary>
        public IQueryable<StorageUserBranchDefault> Query(long? userId = null, long? branchId = null)
        {
            IQueryable<StorageUserBranchDefault> query = DbSet;

            if (userId.HasValue)
            {
                query = query.Where(entry => entry.UserId == userId.Value);
            }

            if (branchId.HasValue)
            {
                query = query.Where(entry => entry.BranchId == branchId.Value);
            }

            return query;
        }

        public IEnumerable<StorageUserBranchDefault> QueryAdded(long? userId = null, long? branchId = null)
        {
            // Filtering happens in memory over the pending entries with LINQ to Objects, not in
            // SQL.
            IEnumerable<StorageUserBranchDefault> query = Context.Added<StorageUserBranchDefault>().Select(entry => entry.Entity);

            if (userId.HasValue)
            {
                query = query.Where(entry => entry.UserId == userId.Value);
            }

            if (branchId.HasValue)
            {
                query = query.Where(entry => entry.BranchId == branchId.Value);
            }

            return query;
        }

        #endregion

        #region remove

        public StorageUserBranchDefault Remove(long userId, long branchId)
        {
            // Find looks only at the database, so a pending entry for the pair is not removed;
            // null is returned when nothing matches.
            var entry = Find(userId, branchId);

            return Remove(entry);
        }

        public StorageUserBranchDefault Remove(StorageUserBranchDefault entry)
        {
            if (entry is null)
            {
                return null;
            }

            return DbSet.Remove(entry);
        }

        public IEnumerable<StorageUserBranchDefault> Remove(IEnumerable<StorageUserBranchDefault> entries)
        {
            // A null sequence returns null instead of reaching RemoveRange.
            if (entries is null)
            {
                return null;
            }

            return DbSet.RemoveRange(entries);
        }

        #endregion
    }
}
