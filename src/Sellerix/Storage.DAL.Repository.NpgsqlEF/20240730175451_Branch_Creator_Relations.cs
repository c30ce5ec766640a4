/*
 * Reworks the link from BranchCreators to Branches as an Entity Framework Core migration. Up drops
 * the foreign key that used the dbo.-style name, adds a unique index on BranchCreators.BranchId,
 * and re-creates the same key under the EF naming scheme with cascade delete, so a branch can have
 * at most one creator row. Down undoes these steps in reverse order and restores the earlier
 * constraint name. BuildTargetModel records the whole storage model as it stands once this
 * migration has run, and EF Core reads it as this migration's target model instead of inspecting
 * the live schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

#nullable disable

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Migrations
{
    /// <summary>
    /// The Migration attribute's id orders this migration among the others and is the value written
    /// to the history table once Up has run; the DbContext attribute binds it to
    /// StorageNpgsqlEFContext so design-time tools find it for that context.
    /// </summary>
    [DbContext(typeof(StorageNpgsqlEFContext))]
    [Migration("20240730175451_Branch_Creator_Relations")]
    public class Branch_Creator_Relations : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old constraint is dropped by name because only its name changes; the same
            // column, principal table and cascade rule come back at the AddForeignKey below.
            migrationBuilder.DropForeignKey(
                name: "FK_dbo.BranchCreators_dbo.Branches_BranchId",
                table: "BranchCreators",
                schema: "dbo");

            // The unique index turns BranchId into a one-to-one link with Branches; building it
            // fails if BranchCreators already holds two rows with the same BranchId, for example
            // two creators recorded for branch 7.
            migrationBuilder.CreateIndex(
                name: "IX_BranchCreators_BranchId",
                schema: "dbo",
                table: "BranchCreators",
                column: "BranchId",
                unique: true);

            // Same column, target and cascade rule as the dropped key, under the name EF derives
            // from table, principal and column; deleting a Branches row deletes its BranchCreators
            // row.
            migrationBuilder.AddForeignKey(
                name: "FK_BranchCreators_Branches_BranchId",
                schema: "dbo",
                table: "BranchCreators",
                column: "BranchId",
                principalSchema: "dbo",
                principalTable: "Branches",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade,
                onUpdate: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up step by step in the opposite order, touching only constraints and the
            // index, never the column or its data.
            migrationBuilder.DropForeignKey(
                name: "FK_BranchCreators_Branches_BranchId",
                table: "BranchCreators",
                schema: "dbo");

            // Without the unique index, BranchCreators may again hold several rows per branch, as
            // the composite key on BranchId and CreatorId alone allows.
            migrationBuilder.DropIndex(
                name: "IX_BranchCreators_BranchId",
                schema: "dbo",
                table: "BranchCreators");

            // Restores the constraint under its earlier name with the same cascade rule, so the
            // schema matches the state before Up.
            migrationBuilder.AddForeignKey(
                name: "FK_dbo.BranchCreators_dbo.Branches_BranchId",
                schema: "dbo",
                table: "BranchCreators",
                column: "BranchId",
                principalSchema: "dbo",
                principalTable: "Branches",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade,
                onUpdate: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Tables without an explicit schema land in dbo; 63 is PostgreSQL's identifier length
            // limit, so EF shortens any generated name longer than that.
            modelBuilder
                .HasDefaultSchema("dbo")
                .HasAnnotation("ProductVersion", "8.0.7")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Integer keys marked as generated become GENERATED BY DEFAULT AS IDENTITY columns,
            // which still accept explicitly supplied values.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.ApplicationUserBranchRole", b =>
                {
                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    b.Property<string>("ApplicationUserId")
                        .HasColumnType("text");

                    b.Property<string>("ApplicationUserName")
                        .HasColumnType("text");

                    // Byte properties map to smallint because PostgreSQL has no one-byte integer
                    // type; Type and Index elsewhere in the model are stored the same way.
                    b.Property<byte>("Roles")
                        .HasColumnType("smallint");

                    // BranchId and ApplicationUserId together form the key, so a user holds one
                    // role row per branch and a second row for the same pair is rejected.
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

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<string>("Name")
                        .HasColumnType("text");

                    // ParentId is nullable, so a branch without a parent is a root; the
                    // self-relation on this column is configured further down.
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

                    // Index on the self-referencing foreign key column, used when child branches
                    // are looked up by parent.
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

                    // The composite key alone would allow several creators per branch; the unique
                    // index on BranchId just below narrows that to one, matching the WithOne
                    // relation configured later and the index created in Up.
                    b.HasKey("BranchId", "CreatorId")
                        .HasName("PK_dbo.BranchCreators");

                    b.HasIndex("BranchId")
                        .IsUnique();

                    b.HasIndex(new[] { "BranchId" }, "BranchCreators_IX_BranchId");

                    b.ToTable("BranchCreators", "dbo");
                });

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

                    // BranchId alone is the key, so an options row shares its branch's id and
                    // exists at most once per branch.
                    b.HasKey("BranchId");
                    
                    b.ToTable("BranchesOptions", "dbo");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchVersion", b =>
                {
                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<int>("BranchId")
                        .HasColumnType("integer");

                    // Links StorageVersions and Branches many-to-many: each version and branch
                    // pair appears once, with a separate index for lookups from either side.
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

                    // UserId alone is the key, so each game user has at most one branch row at a
                    // time.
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

                    // Rows are addressed by grid key, Type and Index together; since Index is a
                    // byte, each grid key and type can hold at most 256 entries, numbered 0 to
                    // 255.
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

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<long>("Key")
                        .HasColumnType("bigint");

                    b.Property<byte[]>("Value")
                        .HasColumnType("bytea");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id")
                        .HasName("PK_dbo.StoragePairs");

                    // The unique index allows one value per key in each version: key 5 may appear
                    // in version 1 and version 2, but only once within version 2.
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

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("Created")
                        .HasColumnType("integer");

                    b.Property<string>("Reason")
                        .HasColumnType("text");

                    b.Property<Guid>("UserId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.ToTable("StorageVersions", "dbo");
                });

            // Relationships are configured in a second pass, after every entity's columns and keys
            // exist.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.ApplicationUserBranchRole", b =>
                {
                    // The role side has no navigation (null), only the
                    // Branch.ApplicationUserBranchRoles collection; deleting a branch deletes its
                    // role rows.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", null)
                        .WithMany("ApplicationUserBranchRoles")
                        .HasForeignKey("BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    // The self-reference sets neither IsRequired nor OnDelete, so ParentId stays
                    // optional and ChildrenBranches collects the branches whose ParentId points at
                    // this one.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "ParentBranch")
                        .WithMany("ChildrenBranches")
                        .HasForeignKey("ParentId")
                        .HasConstraintName("FK_dbo.Branches_dbo.Branches_ParentId");

                    b.Navigation("ParentBranch");
                });

            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchCreator", b =>
                {
                    // Mirrors Up as a required one-to-one link keyed on BranchCreator.BranchId
                    // with cascade delete; HasForeignKey names the dependent type because WithOne
                    // alone does not say which side holds the key.
                    b.HasOne("Sellerix.Storage.DAL.Models.Branch", "Branch")
                        .WithOne("BranchCreator")
                        .HasForeignKey("Sellerix.Storage.DAL.Models.BranchCreator", "BranchId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Branch");
                });
            
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.BranchOptions", b =>
            {
                // Same one-to-one pattern as BranchCreator; the options row's primary key also
                // serves as its foreign key.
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

                    // Deleting either a branch or a storage version removes the matching linking
                    // rows, so the join table never points at a missing row.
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
                    // StoragePairs.Version refers to StorageVersions.Id, and deleting a version
                    // deletes all of its pairs.
                    b.HasOne("Sellerix.Storage.DAL.Models.StorageVersion", "StorageVersion")
                        .WithMany("StoragePairs")
                        .HasForeignKey("Version")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired()
                        .HasConstraintName("FK_dbo.StoragePairs_dbo.StorageVersionManagers_Version");

                    b.Navigation("StorageVersion");
                });

            // These blocks only list inverse navigations, tying each collection or reference on
            // Branch and StorageVersion to a relation defined above.
            modelBuilder.Entity("Sellerix.Storage.DAL.Models.Branch", b =>
                {
                    b.Navigation("ApplicationUserBranchRoles");

                    b.Navigation("BranchCreator");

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
#pragma warning restore 612, 618
        }
    }
}
