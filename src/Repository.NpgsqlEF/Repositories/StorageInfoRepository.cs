/*
 * Repository for StorageInfo rows identified by a three-part key: storage grid key, type byte and
 * index byte. Create adds a fully specified row. The upsert methods find or create the row for the
 * three key parts and then apply the optional text through the entity's Update. QueryInternal
 * narrows DbSet by whichever arguments are non-null, and ByPk matches all three key parts
 * together.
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
    public  class StorageInfoRepository : BaseRepository<StorageInfo, System.Int64, System.Byte, System.Byte>, IStorageInfoRepository
    {
        public StorageInfoRepository(StorageNpgsqlEFContext dbContext)
            : base(dbContext)
        {
        }

        public StorageInfo Create(System.Int64 storageGridKey, System.Byte type, System.Byte index, System.String text)
        {
            return Add(new StorageInfo(storageGridKey, type, index, text));
        }

        /// <summary>
        /// Base-class hook that registers a row carrying only the three key parts and no text.
        /// </summary>
        protected override StorageInfo CreateDefault(System.Int64 storageGridKey, System.Byte type, System.Byte index)
        {
            return Add(new StorageInfo(storageGridKey, type, index));
        }

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        public StorageInfo CreateOrUpdate(System.Int64 storageGridKey, System.Byte type, System.Byte index, System.String? text = null)
        {
            // All three key parts are required here, so the upsert targets one exact row; text may
            // be null and is passed to Update as is.
            var entry = FindOrCreate(storageGridKey, type, index);

            entry.Update(text);
            return entry;
        }

        public async Task<StorageInfo> CreateOrUpdateAsync(System.Int64 storageGridKey, System.Byte type, System.Byte index, System.String? text = null, CancellationToken? cancellationToken = default)
        {
            var entry = await FindOrCreateAsync(storageGridKey, type, index, cancellationToken);

            entry.Update(text);
            return entry;
        }

        private IQueryable<StorageInfo> QueryInternal(System.Int64? storageGridKey = default, System.Byte? type = default, System.Byte? index = default, System.String? text = null)
        {
            IQueryable<StorageInfo> query = DbSet;

            if (storageGridKey != null)
            {
                query = query.Where(entry => entry.StorageGridKey == storageGridKey.Value);
            }

            if (type != null)
            {
                query = query.Where(entry => entry.Type == type.Value);
            }

            if (index != null)
            {
                query = query.Where(entry => entry.Index == index.Value);
            }

            // Unlike the key filters, text is compared by string equality and skipped only when
            // null, so an empty string still filters to rows whose text is empty.
            if (text != null)
            {
                query = query.Where(entry => entry.Text == text);
            }

            return query;
        }

        [Obsolete("Please move all query logic to partial Repository file")]
        public IQueryable<StorageInfo> Query(System.Int64? storageGridKey = default, System.Byte? type = default, System.Byte? index = default, System.String? text = null)
        {
            return QueryInternal(storageGridKey, type, index, text);
        }

        /// <summary>
        /// All three parts must match: grid key 10 with type 2 and index 0 does not match the row
        /// with index 1.
        /// </summary>
        protected override Expression<Func<StorageInfo, bool>> ByPk(System.Int64 storageGridKey,System.Byte type,System.Byte index)
        {
            return x => x.StorageGridKey == storageGridKey && x.Type == type && x.Index == index;
        }
    }
}
