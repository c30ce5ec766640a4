namespace Sellerix.Storage.DAL.Repository.Base;

/// <summary>A repository of the storage library; the libraries hand them out by interface.</summary>
public interface IStorageRepository
{
}
