namespace Sellerix.Storage.DAL.Models;

/// <summary>A user's role on a branch, stored as smallint.</summary>
public enum BranchRole : byte
{
    Read = 1,
}
