/*
 * Pairs an integer id with a tags string that may be null.
 */
namespace Sellerix.Storage.DAL.Repository.DTO;

public class BranchTagsDTO
{
    public int Id { get; set; }
    public string? Tags { get; set; }
}
