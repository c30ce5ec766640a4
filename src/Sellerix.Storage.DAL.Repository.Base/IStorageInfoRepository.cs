/*
 * Declares the repository of storage info rows, keyed by grid key, type and index. It offers
 * Create, an obsolete and an async create-or-update, and an obsolete query whose filters all
 * default to null.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base
{
    public interface IStorageInfoRepository : IStorageRepository
    {
        /// <summary>
        /// Create takes text as non-nullable, while both create-or-update forms let it be null.
        /// </summary>
        StorageInfo Create(System.Int64 storageGridKey, System.Byte type, System.Byte index, System.String text);

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        StorageInfo CreateOrUpdate(System.Int64 storageGridKey, System.Byte type, System.Byte index, System.String? text = null);

        Task<StorageInfo> CreateOrUpdateAsync(System.Int64 storageGridKey, System.Byte type, System.Byte index, System.String? text = null, CancellationToken? cancellationToken = default);

        [Obsolete("Please move all query logic to partial Repository file")]
        IQueryable<StorageInfo> Query(System.Int64? storageGridKey = default, System.Byte? type = default, System.Byte? index = default, System.String? text = null);
    }
}
