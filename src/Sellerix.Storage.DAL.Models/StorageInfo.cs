/*
 * Keeps an optional text under a three-part key of grid key, type and index. Update leaves the key
 * alone and can replace Text, but since null means keep, it can never clear it.
 */
namespace Sellerix.Storage.DAL.Models;

public class StorageInfo
{
    public StorageInfo(long storageGridKey, byte type, byte index, string? text = null)
    {
        StorageGridKey = storageGridKey;
        Type = type;
        Index = index;
        Text = text;
    }

    public long StorageGridKey { get; set; }
    public byte Type { get; set; }
    public byte Index { get; set; }
    public string? Text { get; set; }

    public void Update(string? text = null)
    {
        Text = text ?? Text;
    }
}
