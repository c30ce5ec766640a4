/*
 * Stores and looks up links between a branch and an application user, each carrying a user name
 * and a BranchRole, keyed by the pair of branch id and user id. The creation paths wrap a new
 * entity in Add. The create-or-update paths pass the key pair to FindOrCreate or
 * FindOrCreateAsync, then apply Update to the returned entity. Queries stack optional equality
 * filters on top of DbSet.
 */
using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories
{
    /// <inheritdoc cref="IApplicationUserBranchRoleRepository"/>
    public class ApplicationUserBranchRoleRepository : BaseRepository<ApplicationUserBranchRole, int, string>, IApplicationUserBranchRoleRepository
    {
        public ApplicationUserBranchRoleRepository(StorageNpgsqlEFContext dbContext) : base(dbContext) { }

        public ApplicationUserBranchRole Create(int branchId, string applicationUserId, string applicationUserName, BranchRole role)
        {
            return Add(new ApplicationUserBranchRole(branchId, applicationUserId, applicationUserName, role));
        }

        [Obsolete("Please use 'CreateOrUpdateAsync'")]
        public ApplicationUserBranchRole CreateOrUpdate(int branchId, string applicationUserId, string? applicationUserName = null, BranchRole? roles = null)
        {
            // The entity returned by FindOrCreate is changed in memory by Update; no save of the
            // context happens in this method.
            var applicationUserBranchRole = FindOrCreate(branchId, applicationUserId);
            applicationUserBranchRole.Update(applicationUserName, roles);
            return applicationUserBranchRole;
        }

        public async Task<ApplicationUserBranchRole> CreateOrUpdateAsync(int branchId, string applicationUserId, string? applicationUserName = null, BranchRole? roles = null, CancellationToken? cancellationToken = null)
        {
            // The nullable cancellation token is passed through as given, including when it is
            // null.
            var applicationUserBranchRoles = await FindOrCreateAsync(branchId, applicationUserId, cancellationToken);

            applicationUserBranchRoles.Update(applicationUserName, roles);

            return applicationUserBranchRoles;
        }

        /// <summary>
        /// Each non-null argument adds one equality Where, so the filters combine with AND, and
        /// with every argument null the whole DbSet is returned. Example: branchId 5 and
        /// applicationUserId "u1" yield only rows whose BranchId is 5 and whose ApplicationUserId
        /// is "u1".
        /// </summary>
        private IQueryable<ApplicationUserBranchRole> QueryInternal(int? branchId = null, string? applicationUserId = null, string? applicationUserName = null, BranchRole? roles = null)
        {
            IQueryable<ApplicationUserBranchRole> query = DbSet;
            if (branchId.HasValue)
            {
                query = query.Where(entry => entry.BranchId == branchId.Value);
            }
            if (applicationUserId != null)
            {
                query = query.Where(entry => entry.ApplicationUserId == applicationUserId);
            }
            if (applicationUserName != null)
            {
                query = query.Where(entry => entry.ApplicationUserName == applicationUserName);
            }
            if (roles.HasValue)
            {
                // Both sides are cast to int, so the roles are matched on their underlying numeric
                // values.
                query = query.Where(entry => (int)entry.Roles == (int)roles.Value);
            }
            return query;
        }

        [Obsolete("Please move all query logic to partial Repository file")]
        public IQueryable<ApplicationUserBranchRole> Query(int? branchId = null, string? applicationUserId = null, string? applicationUserName = null, BranchRole? roles = null)
        {
            return QueryInternal(branchId, applicationUserId, applicationUserName, roles);
        }

        /// <summary>
        /// This is returned as an expression tree rather than a compiled delegate, so a LINQ
        /// provider can translate the match on both key columns.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<ApplicationUserBranchRole, bool>> ByPk(int branchId, string applicationUserId)
        {
            return x => x.BranchId == branchId && x.ApplicationUserId == applicationUserId;
        }

        protected override ApplicationUserBranchRole CreateDefault(int pk1, string pk2)
        {
            return Add(new ApplicationUserBranchRole(pk1, pk2));
        }

        /// <summary>
        /// The null! suppresses the nullability warning, so the entity is built with a null user
        /// name and the BranchRole.Read role.
        /// </summary>
        public ApplicationUserBranchRole Create(int branchId, string userId)
        {
            return Create(branchId, userId, null!, BranchRole.Read);
        }
    }
}
