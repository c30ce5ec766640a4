/*
 * Holds one byte value under a storage key at a version number, with an optional link to that
 * version's object. Id is a separate identity.
 */
namespace Sellerix.Storage.DAL.Models;

public class StoragePair
{
    public StoragePair()
    {
    }

    /// <summary>
    /// Version and storageVersionManager are stored as given; nothing here checks that the number
    /// matches the object's Id.
    /// </summary>
    public StoragePair(long key, int version, byte[]? value, StorageVersionManager? storageVersionManager = null)
    {
        Key = key;
        Version = version;
        Value = value;
        StorageVersionManager = storageVersionManager;
    }

    public int Id { get; set; }
    public long Key { get; set; }
    public int Version { get; set; }
    public byte[]? Value { get; set; }

    public StorageVersionManager? StorageVersionManager { get; set; }

    public void Update(long? key = null, int? version = null, byte[]? value = null, StorageVersionManager? storageVersionManager = null)
    {
        Key = key ?? Key;
        Version = version ?? Version;
        // A null value keeps the old bytes, so Update cannot reset Value to null.
        Value = value ?? Value;
        StorageVersionManager = storageVersionManager ?? StorageVersionManager;
    }
}
