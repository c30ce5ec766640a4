namespace Sellerix.Storage.DAL.Repository.Base;

/// <summary>The storage context, as the unit of work its repositories share.</summary>
public interface IStorageUnitOfWork
{
}
