// The library's example: a branch and a storage version with a storage pair under it, saved and read back.
using System.Text;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.Base;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.Repositories;

// No overview is given here. Everything below shares one library, and so one context, until the
// save.
using (IStorageRepositoryLibrary library = new StorageRepositoryLibrary())
{
    // Id 0 binds to the four-argument CreateOrUpdate, because a string second argument cannot
    // match the int? parentId of the obsolete overload.
    Branch branch = library.GetRepository<IBranchRepository>().CreateOrUpdate(0, "example", "demo", true);
    StorageVersionManager version = library.GetRepository<IStorageVersionManagerRepository>().Create(Guid.NewGuid(), "example");
    library.GetRepository<IVersionBranchReferenceRepository>().Create(version, branch);
    // Key 42 gets the UTF-8 bytes of "hello", tied to the version object passed alongside.
    library.GetRepository<IStoragePairRepository>().Create(42, 0, Encoding.UTF8.GetBytes("hello"), version);
    // One save writes all four rows. The reader below is a separate library, so it can see only
    // what this call stored.
    library.SaveChanges();
    Console.WriteLine($"saved branch {branch.Id} and storage version {version.Id}");

    using IStorageRepositoryLibrary reader = new StorageRepositoryLibrary();
    // The reader asks for the branch's version number, then reads key 42 at that version.
    int read = reader.GetRepository<IVersionBranchReferenceRepository>().GetBranchVersion(branch.Id);
    byte[]? value = reader.GetRepository<IStoragePairRepository>().GetStoragePairBytes(42, read);
    Console.WriteLine($"branch '{reader.GetRepository<IBranchRepository>().GetName(branch.Id)}' is at version {read}; key 42 holds '{Encoding.UTF8.GetString(value!)}'");
}
