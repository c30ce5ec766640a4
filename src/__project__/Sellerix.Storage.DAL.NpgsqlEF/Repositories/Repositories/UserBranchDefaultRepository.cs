/*
 * Stores and looks up UserBranchDefault rows keyed by a user id and a branch id through an Entity
 * Framework DbSet. Database lookups go through Query, which adds a filter only for the ids that
 * are given. Lookups of not-yet-saved entries go through QueryAdded, which reads the context's
 * Added entries instead. FindAll checks pending entries before the database, and FindOrCreate and
 * CreateOrUpdate build on it so that repeated calls before a save can reuse one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Models.Interfaces;
using System.Data.Entity;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories.Interfaces;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    public class UserBranchDefaultRepository : Sellerix.DAL.Repositories.BaseRepository<UserBranchDefault>, IUserBranchDefaultRepository
    {
        public bool Any(int userId, int branchId) => Query(userId, branchId).Any();

        /// <summary>
        /// A null token is replaced with CancellationToken.None so callers may omit it.
        /// </summary>
        public Task<bool> AnyAsync(int userId, int branchId, CancellationToken? cancellationToken = null) => Query(userId, branchId).AnyAsync(cancellationToken ?? CancellationToken.None);

        /// <summary>
        /// Looks only at entries the context reports as added, so rows already in the database are
        /// not counted here.
        /// </summary>
        public bool AnyAdded(int userId, int branchId) => QueryAdded(userId, branchId).Any();

        public int Count(int userId, int branchId) => Query(userId, branchId).Count();

        public Task<int> CountAsync(int userId, int branchId, CancellationToken? cancellationToken = null) => Query(userId, branchId).CountAsync(cancellationToken ?? CancellationToken.None);

        public int Count() => Query().Count();

        public Task<int> CountAsync(CancellationToken? cancellationToken = null) => Query().CountAsync(cancellationToken ?? CancellationToken.None);

        public UserBranchDefault Add(UserBranchDefault entry) => DbSet.Add(entry);

        public void AddRange(IEnumerable<UserBranchDefault> entries) => DbSet.AddRange(entries);

        public UserBranchDefault Create(int userId, int branchId, Branch branch = null)
        {
            var entry = new UserBranchDefault(userId, branchId);
            return Add(entry);
        }
        public UserBranchDefault CreateDefault(int userId, int branchId)
        {
            var entry = new UserBranchDefault(userId, branchId);
            return Add(entry);
        }
        /// <summary>
        /// Returns the found or new entry after passing branch to its Update method; either way the
        /// entry is tracked by the context.
        /// </summary>
        public UserBranchDefault CreateOrUpdate(int userId, int branchId, Branch branch = null)
        {
            UserBranchDefault entry = FindOrCreate(userId, branchId);
            entry.Update(branch);
            return entry;
        }

        public UserBranchDefault Find(int userId, int branchId) => Query(userId, branchId).FirstOrDefault();

        public Task<UserBranchDefault> FindAsync(int userId, int branchId, CancellationToken? cancellationToken = null) => Query(userId, branchId).FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);

        public UserBranchDefault FindAdded(int userId, int branchId) => QueryAdded(userId, branchId).FirstOrDefault();

        /// <summary>
        /// Pending entries win over the database, so a pair created earlier in this context and
        /// returned by Context.Added is found again without a database hit.
        /// </summary>
        public UserBranchDefault FindAll(int userId, int branchId) => FindAdded(userId, branchId) ?? Find(userId, branchId);

        /// <summary>
        /// Adds a new entry only when neither lookup finds the pair; for example, calling it twice
        /// for user 3 and branch 7 before saving can return the same pending entry.
        /// </summary>
        public UserBranchDefault FindOrCreate(int userId, int branchId) => FindAll(userId, branchId) ?? CreateDefault(userId, branchId);

        /// <summary>
        /// Each null argument leaves that column unfiltered: Query(5) returns every row for user 5,
        /// and Query() returns all rows.
        /// </summary>
        public IQueryable<UserBranchDefault> Query(int? userId = default, int? branchId = default)
        {
            var query = DbSet.AsQueryable();
            if ( userId.HasValue)
                query = query.Where(entry => entry.UserId == userId.Value);
            if ( branchId.HasValue)
                query = query.Where(entry => entry.BranchId == branchId.Value);
            return query;
        }

        /// <summary>
        /// Applies the same optional user and branch filters as Query, to the entities of the
        /// context's Added entries rather than to the database.
        /// </summary>
        public IEnumerable<UserBranchDefault> QueryAdded(int? userId = default, int? branchId = default)
        {
            var query = Context.Added<UserBranchDefault>().Select(entry => entry.Entity);
            if ( userId.HasValue)
                query = query.Where(entry => entry.UserId == userId.Value);
            if ( branchId.HasValue)
                query = query.Where(entry => entry.BranchId == branchId.Value);
            return query;
        }

        public UserBranchDefault Remove(int userId, int branchId)
        {
            // Searches the database only, not pending additions; if nothing matches, the null
            // result passes through Remove(entry), which returns null.
            var entry = Find(userId, branchId);
            return Remove(entry);
        }
        public UserBranchDefault Remove(UserBranchDefault entry)
        {
            if ( entry is null)
                return null;
            return DbSet.Remove(entry);
        }

        public IEnumerable<UserBranchDefault> Remove(IEnumerable<UserBranchDefault> entries)
        {
            if (entries is null)
                return null;
            return DbSet.RemoveRange(entries);
        }
    }
}
