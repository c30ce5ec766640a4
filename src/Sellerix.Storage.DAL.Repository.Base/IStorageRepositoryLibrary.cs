using Sellerix.DAL.IRepositories;

namespace Sellerix.Storage.DAL.Repository.Base;

/// <summary>Hands out the storage repositories on one context, and saves what they wrote.</summary>
public interface IStorageRepositoryLibrary : IDisposable
{
    IBaseDbContext Context { get; }
    TRepository GetRepository<TRepository>() where TRepository : IStorageRepository;
    int SaveChanges();
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
