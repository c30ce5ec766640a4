/*
 * Moves the Postgres schema of StorageNpgsqlEFContext forward one step. It renames three tables in
 * the dbo schema, drops three columns from Branches, renames a Branches column and index, and adds
 * a BranchesOptions table that holds at most one row per branch. Up applies these changes and Down
 * reverses them, restoring the old names and adding the dropped columns back as empty nullable
 * columns. BuildTargetModel records the full entity model as it stands after Up, and EF Core
 * compares against it when the next model change is scaffolded. The Migration attribute id fixes
 * where this step runs in the chain of migrations for the context.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

#nullable disable

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(StorageNpgsqlEFContext))]
    [Migration("20240729154655_Refactoring")]
    public class Refactoring : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // In PostgreSQL, renaming a table does not rename its keys, indexes or constraints.
            // The target model below therefore still names the BranchVersions key and indexes
            // after VersionBranchReferences.
            migrationBuilder.RenameTable(
                name: "VersionBranchReferences",
                schema: "dbo",
                newName: "BranchVersions",
                newSchema: "dbo");

            migrationBuilder.RenameTable(
                name: "StorageVersionManagers",
                schema: "dbo",
                newName: "StorageVersions",
                newSchema: "dbo");

            // Dropping a column discards its data for every row. Down re-adds ColorIndex,
            // DeletedAt and DeletedBy as nullable, so after a round trip those columns hold null
            // in every existing row.
            migrationBuilder.DropColumn(
                name: "ColorIndex",
                table: "Branches",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "DeletedAt",
                table: "Branches",
                schema: "dbo");

            migrationBuilder.DropColumn(
                name: "DeletedBy",
                table: "Branches",
                schema: "dbo");

            // Only the table name changes. The key and unique index keep their StorageInfoes
            // names, and BuildTargetModel lists those names.
            migrationBuilder.RenameTable(
                name: "StorageInfoes",
                schema: "dbo",
                newName: "StorageInformation",
                newSchema: "dbo");

            // Renames the column in place, so existing values stay. The Branch entity maps its
            // property as Type from now on.
            migrationBuilder.RenameColumn(
                name: "BranchType",
                table: "Branches",
                newName: "Type",
                schema: "dbo");

            // The new name follows EF Core's default IX_{table}_{column} pattern. That is why the
            // Branch model below declares HasIndex("ParentId") with no explicit name.
            migrationBuilder.RenameIndex(
                name: "Branches_IX_ParentId",
                table: "Branches",
                newName: "IX_Branches_ParentId",
                schema: "dbo");

            // The table is created empty, and nothing copies values from the dropped ColorIndex
            // column into it. Branches that existed before the migration have no options row until
            // one is inserted.
            migrationBuilder.CreateTable(
                name: "BranchesOptions",
                schema: "dbo",
                columns: table => new
                {
                    BranchId = table.Column<int>(type: "integer", nullable: false),
                    Weight = table.Column<int>(type: "integer", nullable: false),
                    BackgroundColor = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: true),
                    ForegroundColor = table.Column<string>(type: "character varying(8)", maxLength: 8, nullable: true)
                },
                constraints: table =>
                {
                    // BranchId serves as both the primary key and the foreign key. This makes the
                    // link one-to-one: each branch can have at most one options row.
                    table.PrimaryKey("PK_BranchesOptions", x => x.BranchId);
                    // With cascade, deleting a Branches row also deletes its BranchesOptions row.
                    // A BranchId with no matching branch is rejected.
                    table.ForeignKey(
                        name: "FK_BranchesOptions_Branches_BranchId",
                        column: x => x.BranchId,
                        principalSchema: "dbo",
                        principalTable: "Branches",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes the renames from Up by swapping name and newName. The renames do not
            // depend on each other, so their order does not matter.
            migrationBuilder.RenameTable(
                name: "BranchVersions",
                schema: "dbo",
                newName: "VersionBranchReferences",
                newSchema: "dbo");

            migrationBuilder.RenameTable(
                name: "StorageVersions",
                schema: "dbo",
                newName: "StorageVersionManagers",
                newSchema: "dbo");

            // Dropping the table removes its foreign key to Branches as well, along with any
            // option rows. Weight and the colour values are not copied back anywhere.
            migrationBuilder.DropTable(
                name: "BranchesOptions",
                schema: "dbo");

            migrationBuilder.RenameTable(
                name: "StorageInformation",
                schema: "dbo",
                newName: "StorageInfoes",
                newSchema: "dbo");

            // Renames Type back to BranchType and keeps the stored values. The index rename that
            // follows restores the older non-default index name.
            migrationBuilder.RenameColumn(
                name: "Type",
                table: "Branches",
                newName: "BranchType",
                schema: "dbo");

            migrationBuilder.RenameIndex(
                name: "IX_Branches_ParentId",
                table: "Branches",
                newName: "Branches_IX_ParentId",
                schema: "dbo");

            // The three re-added columns are all nullable, so adding them to a populated Branches
            // table succeeds without needing a default value.
            migrationBuilder.AddColumn<string>(
                name: "ColorIndex",
                table: "Branches",
                type: "text",
                schema: "dbo",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "DeletedAt",
                table: "Branches",
                type: "integer",
                schema: "dbo",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "DeletedBy",
                table: "Branches",
                type: "uuid",
                schema: "dbo",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // MaxIdentifierLength 63 matches PostgreSQL's identifier limit. Constraint names
            // longer than 63 characters are cut, which is why one BranchVersion foreign key name
            // below ends in "Versi".
            modelBuilder
                .HasDefaultSchema("dbo")
                .HasAnnotation("ProductVersion", "8.0.7")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Makes integer keys with ValueGeneratedOnAdd default to GENERATED BY DEFAULT AS
            // IDENTITY columns. An insert may still supply an explicit Id value.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.ApplicationUserBranchRole", b =>
                {
                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<string>("ApplicationUserId")
                        .HasColumnType("text");

                    b.Property<string>("ApplicationUserName")
                        .HasColumnType("text");

                    // A byte property maps to smallint because PostgreSQL has no one-byte integer
                    // type. The same mapping is used for Branch.Type and for StorageInfo Type and
                    // Index.
                    b.Property<byte>("Roles")
                        .HasColumnType("smallint");

                    // With this composite key, a user holds at most one Roles row per branch.
                    // Roles is one byte value and not a set of rows.
                    b.HasKey("BranchId", "ApplicationUserId")
                        .HasName("PK_dbo.ApplicationUserBranchRoles");

                    b.HasIndex(new[] { "BranchId" }, "ApplicationUserBranchRoles_IX_BranchId");

                    b.ToTable("ApplicationUserBranchRoles", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    // Repeats the identity strategy for Branch.Id, so new branches receive
                    // database-generated ids unless an insert supplies one.
                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(
                        b.Property<int>("Id"));

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .HasColumnType("text");

                    b.Property<int?>("ParentId")
                        .HasColumnType("integer");

                    b.Property<string>("Tags")
                        .HasColumnType("text");

                    b.Property<byte>("Type")
                        .HasColumnType("smallint");

                    b.Property<int>("Updated")
                        .HasColumnType("integer");

                    b.HasKey("Id")
                        .HasName("PK_dbo.Branches");

                    // The index has no explicit name, so EF derives IX_Branches_ParentId. This
                    // matches the name that Up gives to the existing index.
                    b.HasIndex("ParentId");

                    b.ToTable("Branches", "dbo");
                });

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

                    b.HasIndex(new[] { "BranchId" }, "BranchCreators_IX_BranchId");

                    b.ToTable("BranchCreators", "dbo");
                });

            // Target-model shape of the table created in Up. Both colour columns are limited to 8
            // characters by HasMaxLength and character varying(8).
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchOptions", b =>
                {
                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<string>("BackgroundColor")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<string>("ForegroundColor")
                        .HasMaxLength(8)
                        .HasColumnType("character varying(8)");

                    b.Property<int>("Weight")
                        .HasColumnType("integer");

                    // No key name is set here, so EF uses the default PK_BranchesOptions, which is
                    // the same name CreateTable gives in Up.
                    b.HasKey("BranchId");

                    b.ToTable("BranchesOptions", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchVersion", b =>
                {
                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    // This composite key links storage versions and branches many-to-many. A given
                    // (Version, BranchId) pair can appear only once.
                    b.HasKey("Version", "BranchId")
                        .HasName("PK_dbo.VersionBranchReferences");

                    b.HasIndex(new[] { "BranchId" }, "VersionBranchReferences_IX_BranchId");

                    b.HasIndex(new[] { "Version" }, "VersionBranchReferences_IX_Version");

                    b.ToTable("BranchVersions", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.GameUserBranch", b =>
                {
                    b.Property<long>("UserId")
                        .HasColumnType("bigint");

                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    // Only UserId forms the key, so each user maps to exactly one branch at a
                    // time. Moving a user means updating BranchId rather than adding a row.
                    b.HasKey("UserId")
                        .HasName("PK_dbo.GameUserBranches");

                    b.HasIndex(new[] { "BranchId" }, "GameUserBranches_IX_BranchId");

                    b.ToTable("GameUserBranches", "dbo");
                });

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

                    // The key covers StorageGridKey, Type and Index together. For example, grid
                    // key 5 may have rows (Type 1, Index 0) and (Type 1, Index 1), but not two
                    // rows at (1, 0).
                    b.HasKey("StorageGridKey", "Type", "Index")
                        .HasName("PK_dbo.StorageInfoes");

                    b.HasIndex(new[] { "StorageGridKey", "Type", "Index" }, "StorageInfoes_StorageInfoes_IX_StorageGridKey")
                        .IsUnique();

                    b.ToTable("StorageInformation", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StoragePair", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(
                        b.Property<int>("Id"));

                    b.Property<long>("Key")
                        .HasColumnType("bigint");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id")
                        .HasName("PK_dbo.StoragePairs");

                    // The unique index on (Key, Version) allows one value per key in each storage
                    // version. The same key can repeat across versions, for example Key 42 at
                    // Version 3 and at Version 4.
                    b.HasIndex(new[] { "Key", "Version" }, "StoragePairs_IX_Key_Version")
                        .IsUnique();

                    b.HasIndex(new[] { "Version" }, "StoragePairs_IX_Version");

                    b.ToTable("StoragePairs", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StorageVersion", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(
                        b.Property<int>("Id"));

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    b.Property<string>("Reason")
                        .HasColumnType("text");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.ToTable("StorageVersions", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.ApplicationUserBranchRole", b =>
                {
                    // Passing null for the navigation means ApplicationUserBranchRole has no
                    // reference back to its Branch. Only Branch.ApplicationUserBranchRoles
                    // navigates this link, and deleting a branch removes its role rows.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", null)
                        .WithMany("ApplicationUserBranchRoles")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    // This is a self-reference: ParentId points at another Branches row, and null
                    // marks a branch with no parent. Unlike the other relationships here, no
                    // OnDelete behavior is set.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "ParentBranch")
                        .WithMany("ChildrenBranches")
                        .HasForeignKey("ParentId")
                        .HasConstraintName("FK_dbo.Branches_dbo.Branches_ParentId");

                    b.Navigation("ParentBranch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchCreator", b =>
                {
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithMany("BranchCreators")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.BranchCreators_dbo.Branches_BranchId");

                    b.Navigation("Branch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchOptions", b =>
                {
                    // This is the one-to-one counterpart of the BranchesOptions foreign key in Up.
                    // Branch.Options reaches the row and BranchOptions.Branch reaches back.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithOne("Options")
                        .HasForeignKey("Sellerix.Storage.DAL.Models.BranchOptions", "BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Branch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchVersion", b =>
                {
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithMany("BranchVersions")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.VersionBranchReferences_dbo.Branches_BranchId");

                    // BranchVersion.Version refers to StorageVersion.Id. Deleting a storage
                    // version removes its branch links through this cascade, and deleting a branch
                    // removes them through the foreign key above.
                    b.HasOne("Sellerix.Storage.DAL.Models.StorageVersion", "StorageVersion")
                        .WithMany("BranchVersions")
                        .HasForeignKey("Version")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.VersionBranchReferences_dbo.StorageVersionManagers_Versi");

                    b.Navigation("Branch");

                    b.Navigation("StorageVersion");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.GameUserBranch", b =>
                {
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
                    // StoragePair.Version also refers to StorageVersion.Id. Deleting a storage
                    // version therefore deletes every key/value pair stored under it.
                    b.HasOne("Sellerix.Storage.DAL.Models.StorageVersion", "StorageVersion")
                        .WithMany("StoragePairs")
                        .HasForeignKey("Version")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.StoragePairs_dbo.StorageVersionManagers_Version");

                    b.Navigation("StorageVersion");
                });

            // The collection and reference navigations on Branch are declared after all
            // relationships are configured. Each name here must match a WithMany or WithOne name
            // used above.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    b.Navigation("ApplicationUserBranchRoles");

                    b.Navigation("BranchCreators");

                    b.Navigation("BranchVersions");

                    b.Navigation("ChildrenBranches");

                    b.Navigation("GameUserBranches");

                    b.Navigation("Options");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.StorageVersion", b =>
                {
                    b.Navigation("BranchVersions");

                    b.Navigation("StoragePairs");
                });
        }
    }
}
