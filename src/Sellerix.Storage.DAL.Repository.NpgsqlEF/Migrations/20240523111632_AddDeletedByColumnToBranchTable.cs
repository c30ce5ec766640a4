/*
 * Adds a nullable uuid column DeletedBy to the dbo.Branches table and records the EF Core model as
 * it stands once that column exists. Up adds the column and Down drops it, so the two undo each
 * other. BuildTargetModel holds the target snapshot: every entity's columns, keys and indexes are
 * declared first, then the foreign keys between them, then each principal's collection
 * navigations. Branch and StorageVersionManager are the two principals that most other tables hang
 * off, with cascading deletes from both.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

#nullable disable

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(StorageNpgsqlEFContext))]
    [Migration("20240523111632_AddDeletedByColumnToBranchTable")]
    public class AddDeletedByColumnToBranchTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable with no default, so rows already in Branches get NULL and the
            // migration needs no backfill. Only rows given a value later carry one.
            migrationBuilder.AddColumn<Guid>(
                name: "DeletedBy",
                schema: "dbo",
                table: "Branches",
                type: "uuid",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any DeletedBy values stored since Up ran, so a later Up
            // brings the column back with NULL in every row.
            migrationBuilder.DropColumn(
                name: "DeletedBy",
                schema: "dbo",
                table: "Branches");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The 63 here matches PostgreSQL's identifier length limit, and constraint and index
            // names below are kept within it.
            modelBuilder
                .HasAnnotation("ProductVersion", "8.0.0")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Generated integer keys in this model become PostgreSQL identity columns of the BY
            // DEFAULT kind, which still accept an explicit value on insert.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Links an application user to a branch with a role value. The composite key allows
            // one row per user per branch, so a user's roles in a branch sit in that single Roles
            // value.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.ApplicationUserBranchRole", b =>
                {
                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<string>("ApplicationUserId")
                        .HasColumnType("text");

                    b.Property<string>("ApplicationUserName")
                        .HasColumnType("text");

                    // A .NET byte is stored as smallint, which holds its full 0–255 range.
                    b.Property<byte>("Roles")
                        .HasColumnType("smallint");

                    b.HasKey("BranchId", "ApplicationUserId")
                        .HasName("PK_dbo.ApplicationUserBranchRoles");

                    b.HasIndex("BranchId")
                        .HasDatabaseName("ApplicationUserBranchRoles_IX_BranchId");

                    b.ToTable("ApplicationUserBranchRoles", "dbo");
                });

            // Branch is the central table: five other entity types reference it by BranchId, and
            // it references itself through ParentId.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("ColorIndex")
                        .HasColumnType("text");

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    // DeletedAt is a nullable integer, and DeletedBy below is the nullable uuid
                    // that Up adds. A null in DeletedAt or DeletedBy leaves that column empty for
                    // the row.
                    b.Property<int?>("DeletedAt")
                        .HasColumnType("integer");

                    b.Property<Guid?>("DeletedBy")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .HasColumnType("text");

                    b.Property<int?>("ParentId")
                        .HasColumnType("integer");

                    b.Property<string>("Tags")
                        .HasColumnType("text");

                    b.Property<int>("Updated")
                        .HasColumnType("integer");

                    b.HasKey("Id")
                        .HasName("PK_dbo.Branches");

                    // Indexes ParentId, the self-referencing foreign key declared further down, so
                    // looking up a branch's children does not scan the whole table.
                    b.HasIndex("ParentId")
                        .HasDatabaseName("Branches_IX_ParentId");

                    b.ToTable("Branches", "dbo");
                });

            // The key is BranchId plus CreatorId, so the same creator can be recorded once per
            // branch but for any number of branches.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchCreator", b =>
                {
                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<Guid>("CreatorId")
                        .HasColumnType("uuid");

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    b.HasKey("BranchId", "CreatorId")
                        .HasName("PK_dbo.BranchCreators");

                    b.HasIndex("BranchId")
                        .HasDatabaseName("BranchCreators_IX_BranchId");

                    b.ToTable("BranchCreators", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.GameUserBranch", b =>
                {
                    b.Property<long>("UserId")
                        .HasColumnType("bigint");

                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    // The key is UserId alone, so each game user maps to at most one branch. A
                    // second row for the same UserId with another BranchId violates the key.
                    b.HasKey("UserId")
                        .HasName("PK_dbo.GameUserBranches");

                    b.HasIndex("BranchId")
                        .HasDatabaseName("GameUserBranches_IX_BranchId");

                    b.ToTable("GameUserBranches", "dbo");
                });

            // The key spans three columns. For example, StorageGridKey 7 may hold one row each for
            // (Type 1, Index 0) and (Type 1, Index 1), but not two rows for (Type 1, Index 0). The
            // unique index below covers the same three columns in the same order.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StorageInfo", b =>
                {
                    b.Property<long>("StorageGridKey")
                        .HasColumnType("bigint");

                    b.Property<byte>("Type")
                        .HasColumnType("smallint");

                    b.Property<byte>("Index")
                        .HasColumnType("smallint");

                    b.Property<string>("Text")
                        .HasColumnType("text");

                    b.HasKey("StorageGridKey", "Type", "Index")
                        .HasName("PK_dbo.StorageInfoes");

                    b.HasIndex("StorageGridKey", "Type", "Index")
                        .IsUnique()
                        .HasDatabaseName("StorageInfoes_StorageInfoes_IX_StorageGridKey");

                    b.ToTable("StorageInfoes", "dbo");
                });

            // Holds key/value pairs per version. Value is raw bytes in bytea, and Version points
            // at a StorageVersionManager row through the foreign key declared further down.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StoragePair", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<long>("Key")
                        .HasColumnType("bigint");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id")
                        .HasName("PK_dbo.StoragePairs");

                    // The unique index on Key and Version permits one value per key within a
                    // version. For example, Key 42 may have rows for Version 1 and Version 2, but
                    // not two rows for Version 1.
                    b.HasIndex("Key", "Version")
                        .IsUnique()
                        .HasDatabaseName("StoragePairs_IX_Key_Version");

                    // A separate index on Version alone serves lookups and cascading deletes by
                    // version, which the composite index above does not lead with.
                    b.HasIndex("Version")
                        .HasDatabaseName("StoragePairs_IX_Version");

                    b.ToTable("StoragePairs", "dbo");
                });

            // Each row is a version identified by its Id. StoragePairs and VersionBranchReferences
            // use that Id as their Version value.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StorageVersionManager", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    b.Property<string>("Reason")
                        .HasColumnType("text");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.HasKey("Id")
                        .HasName("PK_dbo.StorageVersionManagers");

                    b.ToTable("StorageVersionManagers", "dbo");
                });

            // Ties versions to branches. The composite key allows each version–branch pair once,
            // and each key column also has its own index for lookups from either side.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.VersionBranchReference", b =>
                {
                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.HasKey("Version", "BranchId")
                        .HasName("PK_dbo.VersionBranchReferences");

                    b.HasIndex("BranchId")
                        .HasDatabaseName("VersionBranchReferences_IX_BranchId");

                    b.HasIndex("Version")
                        .HasDatabaseName("VersionBranchReferences_IX_Version");

                    b.ToTable("VersionBranchReferences", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.ApplicationUserBranchRole", b =>
                {
                    // There is no navigation from the role row back to its branch, only the
                    // collection on Branch. A required foreign key with cascade means deleting a
                    // branch deletes its role rows.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", null)
                        .WithMany("ApplicationUserBranchRoles")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    // ParentId is a nullable int, so this relationship is optional: a branch with
                    // no parent is a root, and ChildrenBranches is the inverse collection.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "ParentBranch")
                        .WithMany("ChildrenBranches")
                        .HasForeignKey("ParentId")
                        .HasConstraintName("FK_dbo.Branches_dbo.Branches_ParentId");

                    b.Navigation("ParentBranch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchCreator", b =>
                {
                    // Required with cascade, so deleting a branch removes its creator rows as
                    // well.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithMany("BranchCreators")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.BranchCreators_dbo.Branches_BranchId");

                    b.Navigation("Branch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.GameUserBranch", b =>
                {
                    // Deleting a branch removes the game users' assignments to it through this
                    // cascade.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithMany("GameUserBranches")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.GameUserBranches_dbo.Branches_BranchId");

                    b.Navigation("Branch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StoragePair", b =>
                {
                    // StoragePair.Version is the foreign key to StorageVersionManager.Id. Deleting
                    // a version row therefore deletes every pair stored under that version.
                    b.HasOne("Sellerix.Storage.DAL.Models.StorageVersionManager", "StorageVersionManager")
                        .WithMany("StoragePairs")
                        .HasForeignKey("Version")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.StoragePairs_dbo.StorageVersionManagers_Version");

                    b.Navigation("StorageVersionManager");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.VersionBranchReference", b =>
                {
                    // A VersionBranchReference depends on both a branch and a version. Deleting
                    // either principal deletes the reference through its cascade.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithMany("VersionBranchReferences")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.VersionBranchReferences_dbo.Branches_BranchId");

                    b.HasOne("Sellerix.Storage.DAL.Models.StorageVersionManager", "StorageVersionManagers")
                        .WithMany("VersionBranchReferences")
                        .HasForeignKey("Version")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.VersionBranchReferences_dbo.StorageVersionManagers_Versi");

                    b.Navigation("Branch");

                    b.Navigation("StorageVersionManagers");
                });

            // These are the collection sides of the Branch relationships declared above. Each name
            // must match a WithMany argument for EF to pair the two ends of the relationship.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    b.Navigation("ApplicationUserBranchRoles");

                    b.Navigation("BranchCreators");

                    b.Navigation("ChildrenBranches");

                    b.Navigation("GameUserBranches");

                    b.Navigation("VersionBranchReferences");
                });

            // Pairs with the WithMany calls in the StoragePair and VersionBranchReference blocks,
            // completing both relationships whose foreign key is Version.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StorageVersionManager", b =>
                {
                    b.Navigation("StoragePairs");

                    b.Navigation("VersionBranchReferences");
                });
#pragma warning restore 612, 618
        }
    }
}
