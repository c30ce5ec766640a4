/*
 * Stores per-branch display options (a weight and two colors) keyed by branch id through the
 * shared base repository. Create adds a new row. CreateOrUpdateAsync loads or creates the row for
 * a branch and applies the given values. GetAsync reads the weights for a set of branches. ByPk
 * tells the base class that the branch id alone identifies a row.
 */
using Microsoft.EntityFrameworkCore;

using Sellerix.DAL.Repositories.Core.BaseRepositories;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

using System.Linq.Expressions;

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

public class BranchOptionsRepository : BaseRepository<BranchOptions, int>, IBranchOptionsRepository
{

    public BranchOptionsRepository(StorageNpgsqlEFContext dbContext) : base(dbContext) { }
    
    public new Models.BranchOptions Create(
        int branchId,
        ushort weight,
        string foregroundColor,
        string backgroundColor,
        Models.Branch? branch = null)
    {
        return Add(new BranchOptions(branchId, weight, foregroundColor, backgroundColor, branch));
    }

    public async Task<Models.BranchOptions> CreateOrUpdateAsync(
        int branchId,
        ushort? weight = null,
        string? foregroundColor = null,
        string? backgroundColor = null,
        Models.Branch? branch = null,
        CancellationToken token = default)
    {
        Models.BranchOptions branchOptions = await FindOrCreateAsync(branchId, token);
        branchOptions.Update(weight, foregroundColor, backgroundColor, branch);

        return branchOptions;
    }

    /// <summary>
    /// Branches with no row or with Weight 0 are left out, so callers must read a missing key as no
    /// weight; for ids 1, 2 and 3, where 2 has weight 0 and 3 has no row, only key 1 comes back.
    /// </summary>
    public Task<Dictionary<int, ushort>> GetAsync(IEnumerable<int> branchesIds, CancellationToken token)
    {
        return DbSet
            .Where(x => branchesIds.Contains(x.BranchId) && x.Weight > 0)
            .ToDictionaryAsync(x => x.BranchId, x => x.Weight, token);
    }

    protected override Expression<Func<BranchOptions, bool>> ByPk(int id)
    {
        return x => x.BranchId == id;
    }
}
