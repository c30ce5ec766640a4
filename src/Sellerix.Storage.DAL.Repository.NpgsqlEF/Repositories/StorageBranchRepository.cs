/*
 * Gives data access to StorageBranch rows through an Entity Framework DbSet inherited from
 * BaseRepository. Lookups go either to the database through Query or to entities pending insertion
 * through QueryAdded. Find, Count and Any ask only the database, while FindAdded and AnyAdded look
 * only at pending entities. FindAll checks pending entities first and then the database, and
 * FindOrCreate and CreateOrUpdate build on FindAll. Add, Create and the Remove overloads only
 * change what the context tracks until its changes are saved.
 */
using Sellerix.DAL.Repositories;
using Sellerix.Storage.DAL.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    public class StorageBranchRepository : BaseRepository<StorageBranch>, IStorageBranchRepository
    {
        /// <summary>
        /// Asks the database only, so a branch that was added but not yet saved is not seen here;
        /// AnyAdded covers that case.
        /// </summary>
        public bool Any(long id)
        {
            return Query(id).Any();
        }

        public Task<bool> AnyAsync(long id, CancellationToken? cancellationToken = null)
        {
            // A null token becomes CancellationToken.None, which makes the call uncancellable;
            // every async method in this class does the same.
            return Query(id).AnyAsync(cancellationToken ?? CancellationToken.None);
        }

        public bool AnyAdded(long id)
        {
            return QueryAdded(id).Any();
        }

        public int Count(long id)
        {
            return Query(id).Count();
        }

        public Task<int> CountAsync(long id, CancellationToken? cancellationToken = null)
        {
            return Query(id).CountAsync(cancellationToken ?? CancellationToken.None);
        }

        public int Count()
        {
            return Query().Count();
        }

        public Task<int> CountAsync(CancellationToken? cancellationToken = null)
        {
            return Query().CountAsync(cancellationToken ?? CancellationToken.None);
        }

        public StorageBranch Add(StorageBranch entry)
        {
            // DbSet.Add marks the entity as added and returns the same instance. Its row is
            // inserted only when changes are saved, so until then FindAdded sees it but Find does
            // not.
            var e = DbSet.Add(entry);
            return e;
        }

        public void AddRange(IEnumerable<StorageBranch> entries)
        {
            DbSet.AddRange(entries);
        }

        public StorageBranch Create(string name, string tags, bool isActive, int createdAt, int? deletedAt)
        {
            var e = Add(new StorageBranch(name, tags, isActive, createdAt, deletedAt));
            return e;
        }

        public StorageBranch CreateDefault()
        {
            var e = Add(new StorageBranch());
            return e;
        }

        public StorageBranch CreateOrUpdate(long id, string name = null, string tags = null, bool? isActive = null, int? createdAt = null, int? deletedAt = null)
        {
            // If no pending or stored branch has this id, FindOrCreate adds a default entity, and
            // the given values are then applied to whichever entity came back.
            var entry = FindOrCreate(id);
            entry.Update(name, tags, isActive, createdAt, deletedAt);
            return entry;
        }

        public StorageBranch Find(long id)
        {
            return Query(id).FirstOrDefault();
        }

        public Task<StorageBranch> FindAsync(long id, CancellationToken? cancellationToken = null)
        {
            return Query(id).FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);
        }

        public StorageBranch FindAdded(long id)
        {
            return QueryAdded(id).FirstOrDefault();
        }

        public StorageBranch FindAll(long id)
        {
            // Pending entities are checked first because a database query cannot see an unsaved
            // Add.
            return FindAdded(id) ?? Find(id);
        }

        public StorageBranch FindOrCreate(long id)
        {
            return FindAll(id) ?? CreateDefault();
        }

        /// <summary>
        /// Adds one equality filter, joined by AND, for each non-null argument, and the query runs
        /// only when enumerated. A null argument means no filter, so this cannot select rows whose
        /// column is null. For example, Query(isActive: true) matches every active branch whatever
        /// its DeletedAt.
        /// </summary>
        public IQueryable<StorageBranch> Query(long? id = null, string name = null, string tags = null, bool? isActive = null, int? createdAt = null, int? deletedAt = null)
        {
            var q = DbSet as IQueryable<StorageBranch>;
            if (id != null)
            {
                q = q.Where(entry => entry.Id == id);
            }
            if (name != null)
            {
                q = q.Where(entry => entry.Name == name);
            }
            if (tags != null)
            {
                q = q.Where(entry => entry.Tags == tags);
            }
            if (isActive != null)
            {
                q = q.Where(entry => entry.IsActive == isActive);
            }
            if (createdAt != null)
            {
                q = q.Where(entry => entry.CreatedAt == createdAt);
            }
            if (deletedAt != null)
            {
                q = q.Where(entry => entry.DeletedAt == deletedAt);
            }
            return q;
        }

        public IEnumerable<StorageBranch> QueryAdded(long? id = null, string name = null, string tags = null, bool? isActive = null, int? createdAt = null, int? deletedAt = null)
        {
            // Applies the same filters as Query with LINQ, but to the entities taken from
            // Context.Added instead of to the table.
            var q = Context.Added<StorageBranch>().Select(entry => entry.Entity);
            if (id != null)
            {
                q = q.Where(entry => entry.Id == id);
            }
            if (name != null)
            {
                q = q.Where(entry => entry.Name == name);
            }
            if (tags != null)
            {
                q = q.Where(entry => entry.Tags == tags);
            }
            if (isActive != null)
            {
                q = q.Where(entry => entry.IsActive == isActive);
            }
            if (createdAt != null)
            {
                q = q.Where(entry => entry.CreatedAt == createdAt);
            }
            if (deletedAt != null)
            {
                q = q.Where(entry => entry.DeletedAt == deletedAt);
            }
            return q;
        }

        public StorageBranch Remove(long id)
        {
            // Find asks only the database, so a branch that is still pending is not removed by id,
            // and a miss returns null.
            var entry = Find(id);
            return Remove(entry);
        }

        public StorageBranch Remove(StorageBranch entry)
        {
            // Returning null here lets Remove(long) pass a failed lookup straight through without
            // touching the DbSet.
            if (entry == null)
            {
                return null;
            }
            var e = DbSet.Remove(entry);
            return e;
        }

        public IEnumerable<StorageBranch> Remove(IEnumerable<StorageBranch> entries)
        {
            if (entries == null)
            {
                return null;
            }
            // Marks every given entity for deletion; a null sequence returns null instead.
            var e = DbSet.RemoveRange(entries);
            return e;
        }          
    }
}
