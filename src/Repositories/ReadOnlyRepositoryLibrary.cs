/*
 * Builds a storage repository library over the context returned by CreateReadOnly, and adds
 * private save methods that throw instead of saving.
 */
using System.Threading.Tasks;
using static Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers.StorageNpgsqlEFContext;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
  public class ReadOnlyRepositoryLibrary : StorageRepositoryLibrary
  {
    /// <summary>
    /// The context comes from the statically imported CreateReadOnly factory and is passed to the
    /// base constructor.
    /// </summary>
    public ReadOnlyRepositoryLibrary() : base(CreateReadOnly()) { }
    private void SaveChanges() { throw new System.Exception("Cannot save because context is read only"); }
    /// <summary>
    /// Throws when called rather than returning a faulted task.
    /// </summary>
    private Task<int> SaveChangesAsync() { throw new System.Exception("Cannot save because context is read only"); }
  }
}
