// Stand-in for the Sellerix framework's repository library (Sellerix.DAL.Repositories), over EF Core.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Sellerix.DAL.Repositories;

/// <summary>Owns one context and hands out the repositories built on it, by their interface.</summary>
public abstract class RepositoryLibrary<TContext, TIContext, TIRepository> : IDisposable
    where TContext : DbContext, TIContext
{
    private readonly TContext context;

    /// <summary>A library on a context made from configuration by the design-time factory of the context's assembly.</summary>
    protected RepositoryLibrary() : this(CreateContext()) { }

    protected RepositoryLibrary(TContext context) => this.context = context;

    public TIContext Context => context;

    protected abstract Type[] GetTypes<TRepository>();

    public TRepository GetRepository<TRepository>() where TRepository : TIRepository
    {
        Type type = GetTypes<TRepository>().First(t => t.IsClass && !t.IsAbstract && typeof(TRepository).IsAssignableFrom(t));
        return (TRepository)Activator.CreateInstance(type, context)!;
    }

    public int SaveChanges() => context.SaveChanges();

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => context.SaveChangesAsync(cancellationToken);

    public void Dispose() => context.Dispose();

    private static TContext CreateContext()
    {
        Type factory = typeof(TContext).Assembly.GetTypes()
            .First(t => !t.IsAbstract && typeof(IDesignTimeDbContextFactory<TContext>).IsAssignableFrom(t));
        return ((IDesignTimeDbContextFactory<TContext>)Activator.CreateInstance(factory)!).CreateDbContext(Array.Empty<string>());
    }
}
