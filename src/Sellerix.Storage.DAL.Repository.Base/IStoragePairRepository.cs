/*
 * Declares the repository of storage pairs: byte values under a long key at an int version.
 * Besides create, create-or-update by pair id and a query, it reads one pair for a key and the
 * pair before a given one. Its remaining readers take a list of version numbers and return one max
 * version, one value's bytes, or dictionaries keyed by storage key.
 */
using Sellerix.Storage.DAL.Models;

namespace Sellerix.Storage.DAL.Repository.Base
{
    /// <summary>The values kept per key and storage version.</summary>
    public interface IStoragePairRepository : IStorageRepository
    {
        /// <summary>
        /// Has no id parameter, since the pair's Id is an identity column; key and version must be
        /// unique together in the table.
        /// </summary>
        StoragePair Create(System.Int64 key, System.Int32 version, System.Byte[] value, StorageVersionManager? storageVersionManager = null);

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        StoragePair CreateOrUpdate(System.Int32 id, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null, StorageVersionManager? storageVersionManager = null);

        Task<StoragePair> CreateOrUpdateAsync(System.Int32 id, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null, StorageVersionManager? storageVersionManager = null, CancellationToken? cancellationToken = default);

        [Obsolete("Please move all query logic to partial Repository file")]
        IQueryable<StoragePair> Query(System.Int32? id = default, System.Int64? key = default, System.Int32? version = default, System.Byte[]? value = null);

        /// <summary>
        /// The return type is nullable, so callers must handle a null pair.
        /// </summary>
        StoragePair? LastOrDefault(long storageKey);
        StoragePair? GetPreviousVersionStoragePair(StoragePair storagePair);
        int GetStoragePairMaxVersion(long key, List<int> childrenVersions);
        /// <summary>
        /// Unlike GetStoragePairMaxVersion, this reader accepts a null key. It returns nullable
        /// bytes, which the example reads for key 42.
        /// </summary>
        byte[]? GetStoragePairBytes(long? key, int version);
        /// <summary>
        /// Both dictionary readers take the storage keys and the version list, in opposite
        /// parameter order. One maps each key to an int, the other to a byte array.
        /// </summary>
        Dictionary<long, int> GetKeysWithMaxVersion(List<int> childrenVersions, ICollection<long> longIds);
        Dictionary<long, byte[]> GetKeysWithValuesByMaxVersion(ICollection<long> longIds, List<int> childrenVersions);
    }
}
