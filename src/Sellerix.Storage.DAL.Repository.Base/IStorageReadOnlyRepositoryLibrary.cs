using Sellerix.DAL.IRepositories;

namespace Sellerix.Storage.DAL.Repository.Base;

/// <summary>Hands out the storage repositories on a context that only reads.</summary>
public interface IStorageReadOnlyRepositoryLibrary : IDisposable
{
    IReadOnlyBaseDbContext Context { get; }
    TRepository GetRepository<TRepository>() where TRepository : IStorageRepository;
}
