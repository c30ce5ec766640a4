using Microsoft.EntityFrameworkCore;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellerix.Storage.DAL.Tests;

/// <summary>
/// Each test runs on the database that appsettings.json names: made anew from all the migrations once per run,
/// and emptied before each test.
/// </summary>
public abstract class StorageTest : IDisposable
{
    private static readonly Lazy<bool> Migrated = new(() =>
    {
        using StorageNpgsqlEFContext context = NewContext();
        context.Database.EnsureDeleted();
        context.Database.Migrate();
        return true;
    });

    protected StorageTest()
    {
        _ = Migrated.Value;
        Context = NewContext();
        Context.Database.ExecuteSqlRaw(
            "TRUNCATE dbo.\"Branches\", dbo.\"StorageVersionManagers\", dbo.\"StorageInfoes\" RESTART IDENTITY CASCADE");
        Library = new StorageRepositoryLibrary(Context);
    }

    protected StorageNpgsqlEFContext Context { get; }

    protected StorageRepositoryLibrary Library { get; }

    protected static StorageNpgsqlEFContext NewContext() => new StorageNpgsqlEFContextDesignFactory().CreateDbContext([]);

    protected T Repository<T>() where T : IStorageRepository => Library.GetRepository<T>();

    /// <summary>A library on a new context, as another caller opens it.</summary>
    protected StorageRepositoryLibrary NewLibrary()
    {
        var library = new StorageRepositoryLibrary(NewContext());
        opened.Add(library);
        return library;
    }

    /// <summary>A repository on a new context, to read what was saved.</summary>
    protected T Fresh<T>() where T : IStorageRepository => NewLibrary().GetRepository<T>();

    private readonly List<IDisposable> opened = new();

    public void Dispose()
    {
        Library.Dispose();
        opened.ForEach(library => library.Dispose());
    }
}
