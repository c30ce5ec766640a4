/*
 * Pairs an integer id with a name that may be null.
 */
namespace Sellerix.Storage.DAL.Repository.DTO;

public class BranchNameDTO
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
