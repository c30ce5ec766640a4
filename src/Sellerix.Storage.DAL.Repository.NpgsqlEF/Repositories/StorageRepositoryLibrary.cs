/*
 * Two repository libraries over the storage Npgsql EF context, one writable and one read-only,
 * both handing the base class every type in this assembly.
 */
using Sellerix.DAL.IRepositories;
using Sellerix.DAL.Repositories;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;
using System;
using System.Reflection;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class StorageRepositoryLibrary : RepositoryLibrary<StorageNpgsqlEFContext, IBaseDbContext, IStorageRepository>, IStorageRepositoryLibrary
{
    public StorageRepositoryLibrary() : base() { }
    public StorageRepositoryLibrary(StorageNpgsqlEFContext context) : base(context) { }
    /// <summary>
    /// TRepository is not used, so every repository type gets the same full type list.
    /// </summary>
    protected override Type[] GetTypes<TRepository>() => Assembly.GetAssembly(typeof(StorageRepositoryLibrary)).GetTypes();
}

public class StorageReadOnlyRepositoryLibrary : RepositoryLibrary<StorageNpgsqlEFContext, IReadOnlyBaseDbContext, IStorageRepository>, IStorageReadOnlyRepositoryLibrary
{
    /// <summary>
    /// No context can be passed in; the base always gets the one CreateReadOnly returns.
    /// </summary>
    public StorageReadOnlyRepositoryLibrary() : base(StorageNpgsqlEFContext.CreateReadOnly()) { }
    protected override Type[] GetTypes<TRepository>() => Assembly.GetAssembly(typeof(StorageRepositoryLibrary)).GetTypes();
}
