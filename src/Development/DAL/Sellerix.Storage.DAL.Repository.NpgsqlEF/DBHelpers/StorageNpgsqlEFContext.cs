/*
 * An Entity Framework Core context for PostgreSQL that maps the branch, version and storage
 * entities onto tables in the "dbo" schema, giving explicit key, index and constraint names.
 * Callers reach the eight entity sets through IStorageNpgsqlEFContext or use the class as
 * IStorageUnitOfWork. OnModelCreating wires branches into a parent/child tree and links branches
 * to storage versions through VersionBranchReference rows. CreateReadOnly builds a non-tracking
 * instance through the design-time factory, and CreateParameters turns name/value pairs into
 * Npgsql parameters for the base context.
 */
namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Npgsql;
using Sellerix.DAL.Repositories.Core.DbHelper;
using Sellerix.Storage.DAL.Models;
using Sellerix.Storage.DAL.Repository.Base;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Lists the same eight sets the class declares, so code holding only the interface can query every
/// mapped table.
/// </summary>
public interface IStorageNpgsqlEFContext : IEFDbContext
{
    public DbSet<ApplicationUserBranchRole> ApplicationUserBranchRoles { get; set; }
    public DbSet<VersionBranchReference> VersionBranchReferences { get; set; }
    public DbSet<BranchCreator> BranchCreators { get; set; }
    public DbSet<GameUserBranch> GameUserBranches { get; set; }
    public DbSet<Branch> Branches { get; set; }
    public DbSet<StorageVersionManager> StorageVersionManagers { get; set; }
    public DbSet<StoragePair> StoragePairs { get; set; }
    public DbSet<StorageInfo> StorageInfos { get; set; }
}
public class StorageNpgsqlEFContext : BaseEntityContext, IStorageNpgsqlEFContext, IStorageUnitOfWork
{
    /// <summary>
    /// The logger is optional and is passed to the base context as null when absent.
    /// </summary>
    public StorageNpgsqlEFContext(DbContextOptions<StorageNpgsqlEFContext> options,
        ILogger<StorageNpgsqlEFContext>? logger = null) : base (options, logger)
    {
    }

    public DbSet<ApplicationUserBranchRole> ApplicationUserBranchRoles { get; set; }
    public DbSet<VersionBranchReference> VersionBranchReferences { get; set; }
    public DbSet<BranchCreator> BranchCreators { get; set; }
    public DbSet<GameUserBranch> GameUserBranches { get; set; }
    public DbSet<Branch> Branches { get; set; }
    public DbSet<StorageVersionManager> StorageVersionManagers { get; set; }
    public DbSet<StoragePair> StoragePairs { get; set; }
    public DbSet<StorageInfo> StorageInfos { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<Branch>(entity =>
        {
            // Each explicit name replaces the name EF Core would generate by convention, so the
            // schema uses exactly these strings.
            entity.HasKey(e => e.Id).HasName("PK_dbo.Branches");

            entity.ToTable("Branches", "dbo");

            // ParentId points back into Branches, so each branch can have one parent and many
            // children, forming a tree.
            entity.HasIndex(e => e.ParentId, "Branches_IX_ParentId");

            entity.HasOne(d => d.ParentBranch).WithMany(p => p.ChildrenBranches)
                .HasForeignKey(d => d.ParentId)
                .HasConstraintName("FK_dbo.Branches_dbo.Branches_ParentId");
        });

        modelBuilder.Entity<BranchCreator>(entity =>
        {
            // Composite key: a creator can be linked to many branches, but each branch/creator
            // pair appears only once.
            entity.HasKey(e => new { e.BranchId, e.CreatorId }).HasName("PK_dbo.BranchCreators");

            entity.ToTable("BranchCreators", "dbo");

            entity.HasIndex(e => e.BranchId, "BranchCreators_IX_BranchId");

            entity.HasOne(d => d.Branch).WithMany(p => p.BranchCreators)
                .HasForeignKey(d => d.BranchId)
                .HasConstraintName("FK_dbo.BranchCreators_dbo.Branches_BranchId");
        });

        modelBuilder.Entity<GameUserBranch>(entity =>
        {
            // UserId alone is the key, so each user maps to at most one branch.
            entity.HasKey(e => e.UserId).HasName("PK_dbo.GameUserBranches");

            entity.ToTable("GameUserBranches", "dbo");

            entity.HasIndex(e => e.BranchId, "GameUserBranches_IX_BranchId");

            // EF Core will not expect the database to generate UserId; the caller must set it
            // before inserting.
            entity.Property(e => e.UserId).ValueGeneratedNever();

            entity.HasOne(d => d.Branch).WithMany(p => p.GameUserBranches)
                .HasForeignKey(d => d.BranchId)
                .HasConstraintName("FK_dbo.GameUserBranches_dbo.Branches_BranchId");
        });

        modelBuilder.Entity<StorageInfo>(entity =>
        {
            entity.HasKey(e => new { e.StorageGridKey, e.Type, e.Index }).HasName("PK_dbo.StorageInfoes");

            entity.ToTable("StorageInfoes", "dbo");

            // This unique index covers the same three columns as the key, in the same order.
            entity.HasIndex(e => new { e.StorageGridKey, e.Type, e.Index }, "StorageInfoes_StorageInfoes_IX_StorageGridKey").IsUnique();
        });

        modelBuilder.Entity<StoragePair>(entity =>
        {
            entity.HasKey(e => e.Id).HasName("PK_dbo.StoragePairs");

            entity.ToTable("StoragePairs", "dbo");

            // A storage key can appear at most once per version.
            entity.HasIndex(e => new { e.Key, e.Version }, "StoragePairs_IX_Key_Version").IsUnique();

            entity.HasIndex(e => e.Version, "StoragePairs_IX_Version");

            // Version is the foreign key to StorageVersionManager.Id, so every pair belongs to one
            // version.
            entity.HasOne(d => d.StorageVersionManager).WithMany(p => p.StoragePairs)
                .HasForeignKey(d => d.Version)
                .HasConstraintName("FK_dbo.StoragePairs_dbo.StorageVersionManagers_Version");
        });

        modelBuilder.Entity<VersionBranchReference>(entity =>
        { 
            // Join row between a version and a branch; the composite key keeps each pair unique.
            entity.HasKey(e => new { e.Version, e.BranchId }).HasName("PK_dbo.VersionBranchReferences");

            entity.ToTable("VersionBranchReferences", "dbo");

            entity.HasIndex(e => e.BranchId, "VersionBranchReferences_IX_BranchId");

            entity.HasIndex(e => e.Version, "VersionBranchReferences_IX_Version");

            entity.HasOne(e => e.Branch).WithMany(p => p.VersionBranchReferences)
                      .HasForeignKey(d => d.BranchId)
                      .HasConstraintName("FK_dbo.VersionBranchReferences_dbo.Branches_BranchId");

            entity.HasOne(e => e.StorageVersionManagers)
                      .WithMany(p => p.VersionBranchReferences)
                      .HasForeignKey(d => d.Version)
                      .HasConstraintName("FK_dbo.VersionBranchReferences_dbo.StorageVersionManagers_Versi");
        });

        modelBuilder.Entity<StorageVersionManager>(entity =>
        {
            entity.HasKey(e => e.Id).HasName("PK_dbo.StorageVersionManagers");

            entity.ToTable("StorageVersionManagers", "dbo");

            // Uses VersionBranchReference as the join entity for this many-to-many link. The
            // foreign keys configured on that entity above supply its columns.
            entity.HasMany(d => d.Branches).WithMany(p => p.Versions)
                .UsingEntity<VersionBranchReference>();
        });

        modelBuilder.Entity<ApplicationUserBranchRole>(entity =>
        {
            // Only keys and an index are mapped here; no navigation to Branch is configured.
            entity.HasKey(e => new { e.BranchId, e.ApplicationUserId }).HasName("PK_dbo.ApplicationUserBranchRoles");

            entity.ToTable("ApplicationUserBranchRoles", "dbo");

            entity.HasIndex(e => e.BranchId, "ApplicationUserBranchRoles_IX_BranchId");
        });
    }

    /// <summary>A context on the configured database whose queries track nothing.</summary>
    public static StorageNpgsqlEFContext CreateReadOnly()
    {
        // The design-time factory builds the context from its own configuration; no command-line
        // arguments are passed.
        StorageNpgsqlEFContext context = new StorageNpgsqlEFContextDesignFactory().CreateDbContext(Array.Empty<string>());
        // Queries on this context return untracked entities, so changes made to them are not saved
        // by SaveChanges. The caller owns the context and should dispose it.
        context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        return context;
    }

    /// <summary>
    /// Each entry becomes one NpgsqlParameter named by its key; an empty dictionary yields an empty
    /// array.
    /// </summary>
    protected override object[] CreateParameters(Dictionary<string, object> dictionary) =>
    dictionary.Select(x => new NpgsqlParameter(x.Key, x.Value)).ToArray();
}
