// Stand-in for the Sellerix framework's context types (Sellerix.DAL.IRepositories, Sellerix.DAL.Repositories.Core.DbHelper).
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Sellerix.DAL.IRepositories;

namespace Sellerix.DAL.IRepositories
{
    /// <summary>A context that saves.</summary>
    public interface IBaseDbContext
    {
        int SaveChanges();
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>A context that is only read.</summary>
    public interface IReadOnlyBaseDbContext
    {
    }
}

namespace Sellerix.DAL.Repositories.Core.DbHelper
{
    public interface IEFDbContext : IBaseDbContext, IReadOnlyBaseDbContext
    {
    }

    public abstract class BaseEntityContext : DbContext, IEFDbContext
    {
        protected BaseEntityContext(DbContextOptions options, ILogger? logger) : base(options)
        {
        }

        protected abstract object[] CreateParameters(Dictionary<string, object> dictionary);
    }
}
