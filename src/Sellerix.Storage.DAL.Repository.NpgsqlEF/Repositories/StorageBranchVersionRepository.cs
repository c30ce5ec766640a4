/*
 * Gives data access to StorageBranchVersion rows, each looked up by a branch id and version number
 * pair, through an Entity Framework DbSet inherited from BaseRepository. Lookups go either to the
 * database through Query or to pending entities through QueryAdded. FindAll, FindOrCreate and
 * CreateOrUpdate chain these, so an entity added earlier in the same unit of work is found before
 * the database is asked. Add, Create and Remove only change what the context tracks until its
 * changes are saved.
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
    public class StorageBranchVersionRepository : BaseRepository<StorageBranchVersion>, IStorageBranchVersionRepository
    {
        /// <summary>
        /// True when a stored row matches both branchId and version; pending additions are not seen
        /// here, which is what AnyAdded checks.
        /// </summary>
        public bool Any(long branchId, int version)
        {
            return Query(branchId, version).Any();
        }

        public Task<bool> AnyAsync(long branchId, int version, CancellationToken? cancellationToken = null)
        {
            return Query(branchId, version).AnyAsync(cancellationToken ?? CancellationToken.None);
        }

        public bool AnyAdded(long branchId, int version)
        {
            return QueryAdded(branchId, version).Any();
        }

        public int Count(long branchId, int version)
        {
            return Query(branchId, version).Count();
        }

        public Task<int> CountAsync(long branchId, int version, CancellationToken? cancellationToken = null)
        {
            return Query(branchId, version).CountAsync(cancellationToken ?? CancellationToken.None);
        }

        public int Count()
        {
            return Query().Count();
        }

        public Task<int> CountAsync(CancellationToken? cancellationToken = null)
        {
            return Query().CountAsync(cancellationToken ?? CancellationToken.None);
        }

        public StorageBranchVersion Add(StorageBranchVersion entry)
        {
            var e = DbSet.Add(entry);
            return e;
        }

        public void AddRange(IEnumerable<StorageBranchVersion> entries)
        {
            DbSet.AddRange(entries);
        }

        public StorageBranchVersion Create(long branchId, int version, StorageBranch storageBranch = null, StorageVersionManager storageVersionManager = null)
        {
            // The entity is built from branchId and version alone and then marked as added through
            // Add.
            var e = Add(new StorageBranchVersion(branchId, version));
            return e;
        }

        public StorageBranchVersion CreateDefault(long branchId, int version)
        {
            var e = Add(new StorageBranchVersion(branchId, version));
            return e;
        }

        public StorageBranchVersion CreateOrUpdate(long branchId, int version, StorageBranch storageBranch = null, StorageVersionManager storageVersionManager = null)
        {
            // The entity is either the pending or stored one with this pair or a new one built
            // from the same pair. The related branch and manager are then passed to its Update.
            var entry = FindOrCreate(branchId, version);
            entry.Update(storageBranch, storageVersionManager);
            return entry;
        }

        public StorageBranchVersion Find(long branchId, int version)
        {
            return Query(branchId, version).FirstOrDefault();
        }

        public Task<StorageBranchVersion> FindAsync(long branchId, int version, CancellationToken? cancellationToken = null)
        {
            return Query(branchId, version).FirstOrDefaultAsync(cancellationToken ?? CancellationToken.None);
        }

        public StorageBranchVersion FindAdded(long branchId, int version)
        {
            return QueryAdded(branchId, version).FirstOrDefault();
        }

        public StorageBranchVersion FindAll(long branchId, int version)
        {
            // Pending entities are searched before the database because a database query cannot
            // see an entity that was added but not yet saved.
            return FindAdded(branchId, version) ?? Find(branchId, version);
        }

        public StorageBranchVersion FindOrCreate(long branchId, int version)
        {
            // When neither lookup finds the pair, a new entity built from the same branchId and
            // version is added.
            return FindAll(branchId, version) ?? CreateDefault(branchId, version);
        }

        /// <summary>
        /// Filters by each non-null argument, and leaving one out widens the match. For example,
        /// Query(branchId: 5) yields every version of branch 5, and Query() yields the whole table.
        /// The query runs only when enumerated.
        /// </summary>
        public IQueryable<StorageBranchVersion> Query(long? branchId = null, int? version = null)
        {
            var q = DbSet as IQueryable<StorageBranchVersion>;
            if (branchId != null)
            {
                q = q.Where(entry => entry.BranchId == branchId);
            }
            if (version != null)
            {
                q = q.Where(entry => entry.Version == version);
            }
            return q;
        }

        public IEnumerable<StorageBranchVersion> QueryAdded(long? branchId = null, int? version = null)
        {
            // Applies the same filters as Query with LINQ, but to the entities taken from
            // Context.Added instead of to the table.
            var q = Context.Added<StorageBranchVersion>().Select(entry => entry.Entity);
            if (branchId != null)
            {
                q = q.Where(entry => entry.BranchId == branchId);
            }
            if (version != null)
            {
                q = q.Where(entry => entry.Version == version);
            }
            return q;
        }

        public StorageBranchVersion Remove(long branchId, int version)
        {
            // Only stored rows are looked up, so a pending version is not removed by key, and a
            // miss flows through as null.
            var entry = Find(branchId, version);
            return Remove(entry);
        }

        public StorageBranchVersion Remove(StorageBranchVersion entry)
        {
            // Null is returned unchanged so Remove(branchId, version) can pass a failed lookup
            // straight through.
            if (entry == null)
            {
                return null;
            }
            var e = DbSet.Remove(entry);
            return e;
        }

        public IEnumerable<StorageBranchVersion> Remove(IEnumerable<StorageBranchVersion> entries)
        {
            if (entries == null)
            {
                return null;
            }
            // Marks each given entity for deletion; a null sequence returns null.
            var e = DbSet.RemoveRange(entries);
            return e;
        }          
    }
}
