/*
 * Binds the shared repository library to the Npgsql EF context and has it search this assembly's
 * types.
 */
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;
using System;
using System.Reflection;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    public class RepositoryLibrary : Sellerix.DAL.Repositories.RepositoryLibrary<NpgsqlEFContext>
    {
        public RepositoryLibrary() : base()
        {
        }

        public RepositoryLibrary(NpgsqlEFContext context) : base(context)
        {
        }

        protected override Type[] GetTypes<TRepository>()
        {
            // Ignores TRepository and returns every type declared in the assembly that holds this
            // class.
            return Assembly.GetAssembly(typeof(RepositoryLibrary)).GetTypes();
        }
    }
}
