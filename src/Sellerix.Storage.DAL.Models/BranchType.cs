namespace Sellerix.Storage.DAL.Models;

/// <summary>The kind of a branch, stored as smallint; rows older than the column have 1.</summary>
public enum BranchType : byte
{
}
