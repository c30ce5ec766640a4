// Stand-in for the Sellerix framework's base repositories (Sellerix.DAL.Repositories.Core.BaseRepositories), over EF Core.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Sellerix.DAL.Repositories.Core.BaseRepositories;

/// <summary>A repository over one DbSet of the context; it is itself a query over that set.</summary>
public abstract class BaseRepository<TEntity> : IQueryable<TEntity> where TEntity : class
{
    protected BaseRepository(DbContext dbContext) => DbSet = dbContext.Set<TEntity>();

    protected DbSet<TEntity> DbSet { get; }

    public Type ElementType => typeof(TEntity);
    public Expression Expression => ((IQueryable<TEntity>)DbSet).Expression;
    public IQueryProvider Provider => ((IQueryable<TEntity>)DbSet).Provider;
    public IEnumerator<TEntity> GetEnumerator() => ((IEnumerable<TEntity>)DbSet).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    protected TEntity Add(TEntity entity) => DbSet.Add(entity).Entity;

    // The row that the key matches, else a new one; an identity key of 0 matches no row.
    protected TEntity FindOrCreateBy(Expression<Func<TEntity, bool>> byPk, Func<TEntity> createDefault)
        => DbSet.FirstOrDefault(byPk) ?? createDefault();

    protected async Task<TEntity> FindOrCreateByAsync(Expression<Func<TEntity, bool>> byPk, Func<TEntity> createDefault, CancellationToken? cancellationToken)
        => await DbSet.FirstOrDefaultAsync(byPk, cancellationToken ?? CancellationToken.None) ?? createDefault();

    protected async Task RemoveByAsync(Expression<Func<TEntity, bool>> byPk)
        => DbSet.Remove(await DbSet.FirstAsync(byPk));
}

public abstract class BaseRepository<TEntity, TPk> : BaseRepository<TEntity> where TEntity : class
{
    protected BaseRepository(DbContext dbContext) : base(dbContext) { }

    protected abstract Expression<Func<TEntity, bool>> ByPk(TPk pk);
    protected abstract TEntity CreateDefault(TPk pk);

    protected TEntity FindOrCreate(TPk pk) => FindOrCreateBy(ByPk(pk), () => CreateDefault(pk));
    protected Task<TEntity> FindOrCreateAsync(TPk pk, CancellationToken? cancellationToken = null)
        => FindOrCreateByAsync(ByPk(pk), () => CreateDefault(pk), cancellationToken);
    protected Task RemoveAsync(TPk pk) => RemoveByAsync(ByPk(pk));
}

public abstract class BaseRepository<TEntity, TPk1, TPk2> : BaseRepository<TEntity> where TEntity : class
{
    protected BaseRepository(DbContext dbContext) : base(dbContext) { }

    protected abstract Expression<Func<TEntity, bool>> ByPk(TPk1 pk1, TPk2 pk2);
    protected abstract TEntity CreateDefault(TPk1 pk1, TPk2 pk2);

    protected TEntity FindOrCreate(TPk1 pk1, TPk2 pk2) => FindOrCreateBy(ByPk(pk1, pk2), () => CreateDefault(pk1, pk2));
    protected Task<TEntity> FindOrCreateAsync(TPk1 pk1, TPk2 pk2, CancellationToken? cancellationToken = null)
        => FindOrCreateByAsync(ByPk(pk1, pk2), () => CreateDefault(pk1, pk2), cancellationToken);
    protected Task RemoveAsync(TPk1 pk1, TPk2 pk2) => RemoveByAsync(ByPk(pk1, pk2));
}

public abstract class BaseRepository<TEntity, TPk1, TPk2, TPk3> : BaseRepository<TEntity> where TEntity : class
{
    protected BaseRepository(DbContext dbContext) : base(dbContext) { }

    protected abstract Expression<Func<TEntity, bool>> ByPk(TPk1 pk1, TPk2 pk2, TPk3 pk3);
    protected abstract TEntity CreateDefault(TPk1 pk1, TPk2 pk2, TPk3 pk3);

    protected TEntity FindOrCreate(TPk1 pk1, TPk2 pk2, TPk3 pk3) => FindOrCreateBy(ByPk(pk1, pk2, pk3), () => CreateDefault(pk1, pk2, pk3));
    protected Task<TEntity> FindOrCreateAsync(TPk1 pk1, TPk2 pk2, TPk3 pk3, CancellationToken? cancellationToken = null)
        => FindOrCreateByAsync(ByPk(pk1, pk2, pk3), () => CreateDefault(pk1, pk2, pk3), cancellationToken);
    protected Task RemoveAsync(TPk1 pk1, TPk2 pk2, TPk3 pk3) => RemoveByAsync(ByPk(pk1, pk2, pk3));
}
