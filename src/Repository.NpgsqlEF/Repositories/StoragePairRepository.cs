/*
 * Repository for StoragePair rows, each carrying an Int64 storage key, an Int32 version and a
 * byte-array value, and addressed by a separate Int32 id. Besides the id-based create, upsert and
 * filtered query, it adds lookups that work per storage key. These find the newest row by id, the
 * next lower version, the highest version within an allowed set, and per-key maps of those highest
 * versions or their bytes.
 */
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.DAL.Repositories.Core.DbHelper;
using Sellerix.Storage.DAL.Repository.Base;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;
using Microsoft.EntityFrameworkCore;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    public  class StoragePairRepository : BaseRepository<StoragePair, System.Int32>, IStoragePairRepository
    {
        public StoragePairRepository(StorageNpgsqlEFContext dbContext)
            : base(dbContext)
        {
        }

        public StoragePair Create(System.Int64 key, System.Int32 version, System.Byte[] value, StorageVersionManager? storageVersionManager = null)
        {
            return Add(new StoragePair(key, version, value, storageVersionManager));
        }

        protected override StoragePair CreateDefault(System.Int32 id)
        {
            // The id argument is not given to the entity; the row is built with the parameterless
            // constructor and passed to Add.
            return Add(new StoragePair());
        }

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        public StoragePair CreateOrUpdate(System.Int32 id, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null, StorageVersionManager? storageVersionManager = null)
        {
            var entry = FindOrCreate(id);

            entry.Update(key, version, value, storageVersionManager);
            return entry;
        }

        public async Task<StoragePair> CreateOrUpdateAsync(System.Int32 id, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null, StorageVersionManager? storageVersionManager = null, CancellationToken? cancellationToken = default)
        {
            var entry = await FindOrCreateAsync(id, cancellationToken);

            entry.Update(key, version, value, storageVersionManager);
            return entry;
        }

        private IQueryable<StoragePair> QueryInternal(System.Int32? id = default, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null)
        {
            IQueryable<StoragePair> query = DbSet;

            if (id != null)
            {
                query = query.Where(entry => entry.Id == id.Value);
            }

            if (key != null)
            {
                query = query.Where(entry => entry.Key == key.Value);
            }

            if (version != null)
            {
                query = query.Where(entry => entry.Version == version.Value);
            }

            if (value != null)
            {
                query = query.Where(entry => entry.Value == value);
            }

            return query;
        }

        [Obsolete("Please move all query logic to partial Repository file")]
        public IQueryable<StoragePair> Query(System.Int32? id = default, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null)
        {
            return QueryInternal(id, key, version, value);
        }

        protected override Expression<Func<StoragePair, bool>> ByPk(System.Int32 id)
        {
            return x => x.Id == id;
        }

        public StoragePair? LastOrDefault(long storageKey)
        {
            // Picks the row with the highest id among those with this key, or null when the key
            // has none; the ordering is by id, not by version.
            return this.OrderByDescending(x => x.Id).FirstOrDefault(x => x.Key == storageKey);
        }
        
        public StoragePair? GetPreviousVersionStoragePair(StoragePair storagePair)
        {
            // Returns the row with the highest version strictly below the given one for the same
            // key; with versions 1, 3 and 7 stored, passing 7 yields version 3 and passing 1
            // yields null.
            return QueryInternal(key: storagePair.Key)
                .Where(x => x.Version < storagePair.Version)
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();
        }
        
        public int GetStoragePairMaxVersion(long key, List<int> childrenVersions)
        {
            // Only versions listed in childrenVersions count: if the key holds 2, 5 and 9 and the
            // list is 5, 9, 12, the result is 9, and when nothing matches FirstOrDefault returns
            // 0.
            return QueryInternal(key: key)
                .Where(x => childrenVersions.Contains(x.Version))
                .OrderByDescending(x => x.Version)
                .Select(x => x.Version)
                .FirstOrDefault();
        }

        public byte[]? GetStoragePairBytes(long? key, int version)
        {
            // A null key adds no key filter, so the bytes come from any row with that version, and
            // with no ordering it is not fixed which matching row supplies them.
            return QueryInternal(key: key, version: version)
                .Select(x => x.Value)
                .FirstOrDefault();
        }

        public Dictionary<long, int> GetKeysWithMaxVersion(List<int> childrenVersions, ICollection<long> longIds)
        {
            // Keys in longIds with no row at an allowed version are left out of the result rather
            // than mapped to 0.
            return this.Where(x => longIds.Contains(x.Key) && childrenVersions.Contains(x.Version))
                .GroupBy(x => x.Key)
                .ToDictionary(x=>x.Key,x=>x.Max(y=>y.Version));
        }

        public Dictionary<long, byte[]> GetKeysWithValuesByMaxVersion(ICollection<long> longIds, List<int> childrenVersions)
        {
            // Same filter as GetKeysWithMaxVersion, but yields each key's bytes at its highest
            // allowed version; the id list is the first parameter here and the second there.
            return this.Where(x => longIds.Contains(x.Key) && childrenVersions.Contains(x.Version))
                .GroupBy(x => x.Key)
                .ToDictionary(x=>x.Key,x=>x.OrderByDescending(y=>y.Version).First().Value);
        }
    }
}
