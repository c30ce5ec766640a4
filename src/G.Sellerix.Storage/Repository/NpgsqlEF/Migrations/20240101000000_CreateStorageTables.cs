/*
 * Builds the storage database's first schema in dbo: seven tables for branches, their creators and
 * game users, storage info, storage versions, the byte values of each version, and the links
 * between versions and branches. Up creates the tables that others point to (Branches,
 * StorageInfoes, StorageVersionManagers) before the tables holding foreign keys into them. It adds
 * the indexes once every table exists. Down drops the referencing tables first and the two
 * referenced ones last, so no drop is blocked by a foreign key still pointing at its table.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Sellerix.Storage.DAL.Repository.NpgsqlEF.DBHelpers;

#nullable disable

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Migrations
{
    /// <summary>The tables that the storage database held before the first of the other migrations.</summary>
    [DbContext(typeof(StorageNpgsqlEFContext))]
    [Migration("20240101000000_CreateStorageTables")]
    public class CreateStorageTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Creates the dbo schema if it is not there yet. Every table and index below lives in
            // it.
            migrationBuilder.EnsureSchema(name: "dbo");

            // Id is an identity column by default: the database fills it when an insert leaves it
            // out, yet still accepts an explicit value. Created, Updated and DeletedAt are plain
            // integers, not timestamps.
            migrationBuilder.CreateTable(
                name: "Branches",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    ParentId = table.Column<int>(type: "integer", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Created = table.Column<int>(type: "integer", nullable: false),
                    Updated = table.Column<int>(type: "integer", nullable: false),
                    ColorIndex = table.Column<string>(type: "text", nullable: true),
                    Tags = table.Column<string>(type: "text", nullable: true),
                    DeletedAt = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_dbo.Branches", x => x.Id);
                    // This is a self-reference, with ParentId pointing at another row of the same
                    // table. No delete action is given, so the default no-action rule applies:
                    // deleting a branch that still has children pointing at it is refused.
                    table.ForeignKey(
                        name: "FK_dbo.Branches_dbo.Branches_ParentId",
                        column: x => x.ParentId,
                        principalSchema: "dbo",
                        principalTable: "Branches",
                        principalColumn: "Id");
                });

            // StorageInfoes has no generated column, so a row is found only by its three-part key.
            // The model's byte Type and Index are stored as smallint, since PostgreSQL has no
            // one-byte integer type.
            migrationBuilder.CreateTable(
                name: "StorageInfoes",
                schema: "dbo",
                columns: table => new
                {
                    StorageGridKey = table.Column<long>(type: "bigint", nullable: false),
                    Type = table.Column<byte>(type: "smallint", nullable: false),
                    Index = table.Column<byte>(type: "smallint", nullable: false),
                    Text = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    // The composite key allows one row per StorageGridKey, Type and Index. For
                    // example, grid key 7, type 1, index 0 can hold only one Text.
                    table.PrimaryKey("PK_dbo.StorageInfoes", x => new { x.StorageGridKey, x.Type, x.Index });
                });

            // Its identity Id is the version number that StoragePairs.Version and
            // VersionBranchReferences.Version refer to.
            migrationBuilder.CreateTable(
                name: "StorageVersionManagers",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<int>(type: "integer", nullable: false),
                    Reason = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_dbo.StorageVersionManagers", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "BranchCreators",
                schema: "dbo",
                columns: table => new
                {
                    BranchId = table.Column<int>(type: "integer", nullable: false),
                    CreatorId = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The pair of ids is the key, so a creator is listed at most once per branch.
                    table.PrimaryKey("PK_dbo.BranchCreators", x => new { x.BranchId, x.CreatorId });
                    // Cascade: deleting a branch also deletes its creator rows.
                    table.ForeignKey(
                        name: "FK_dbo.BranchCreators_dbo.Branches_BranchId",
                        column: x => x.BranchId,
                        principalSchema: "dbo",
                        principalTable: "Branches",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "GameUserBranches",
                schema: "dbo",
                columns: table => new
                {
                    UserId = table.Column<long>(type: "bigint", nullable: false),
                    BranchId = table.Column<int>(type: "integer", nullable: false),
                    Created = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // UserId alone is the key, so each game user has at most one row and one
                    // branch. A second row for the same user is rejected.
                    table.PrimaryKey("PK_dbo.GameUserBranches", x => x.UserId);
                    // Cascade: deleting a branch removes the game-user rows that point at it.
                    table.ForeignKey(
                        name: "FK_dbo.GameUserBranches_dbo.Branches_BranchId",
                        column: x => x.BranchId,
                        principalSchema: "dbo",
                        principalTable: "Branches",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Pairs have their own identity Id. Key and Version together name a value and are kept
            // unique by an index made below. Value is bytea and may be null.
            migrationBuilder.CreateTable(
                name: "StoragePairs",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Key = table.Column<long>(type: "bigint", nullable: false),
                    Version = table.Column<int>(type: "integer", nullable: false),
                    Value = table.Column<byte[]>(type: "bytea", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_dbo.StoragePairs", x => x.Id);
                    // Cascade: deleting a storage version deletes every pair stored under it.
                    table.ForeignKey(
                        name: "FK_dbo.StoragePairs_dbo.StorageVersionManagers_Version",
                        column: x => x.Version,
                        principalSchema: "dbo",
                        principalTable: "StorageVersionManagers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "VersionBranchReferences",
                schema: "dbo",
                columns: table => new
                {
                    Version = table.Column<int>(type: "integer", nullable: false),
                    BranchId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The pair of ids is the key, so a version is linked to a given branch at most
                    // once.
                    table.PrimaryKey("PK_dbo.VersionBranchReferences", x => new { x.Version, x.BranchId });
                    // Both foreign keys cascade, so deleting either the branch or the version
                    // removes its link rows.
                    table.ForeignKey(
                        name: "FK_dbo.VersionBranchReferences_dbo.Branches_BranchId",
                        column: x => x.BranchId,
                        principalSchema: "dbo",
                        principalTable: "Branches",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_dbo.VersionBranchReferences_dbo.StorageVersionManagers_Versi",
                        column: x => x.Version,
                        principalSchema: "dbo",
                        principalTable: "StorageVersionManagers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Serves lookups of a branch's children, and the check on parent references when a
            // branch is deleted.
            migrationBuilder.CreateIndex(name: "Branches_IX_ParentId", schema: "dbo", table: "Branches", column: "ParentId");
            migrationBuilder.CreateIndex(name: "BranchCreators_IX_BranchId", schema: "dbo", table: "BranchCreators", column: "BranchId");
            migrationBuilder.CreateIndex(name: "GameUserBranches_IX_BranchId", schema: "dbo", table: "GameUserBranches", column: "BranchId");
            migrationBuilder.CreateIndex(name: "StorageInfoes_StorageInfoes_IX_StorageGridKey", schema: "dbo", table: "StorageInfoes",
                columns: new[] { "StorageGridKey", "Type", "Index" }, unique: true);
            // Unique: a key holds at most one value per version. Storing key 42 at version 5 twice
            // fails on the second insert, while key 42 at version 6 is allowed.
            migrationBuilder.CreateIndex(name: "StoragePairs_IX_Key_Version", schema: "dbo", table: "StoragePairs",
                columns: new[] { "Key", "Version" }, unique: true);
            // The Key and Version index leads with Key, so it cannot serve lookups or cascade
            // deletes by Version alone. This index does.
            migrationBuilder.CreateIndex(name: "StoragePairs_IX_Version", schema: "dbo", table: "StoragePairs", column: "Version");
            // The key of VersionBranchReferences leads with Version, so finding the versions of
            // one branch needs this index on BranchId.
            migrationBuilder.CreateIndex(name: "VersionBranchReferences_IX_BranchId", schema: "dbo", table: "VersionBranchReferences", column: "BranchId");
            migrationBuilder.CreateIndex(name: "VersionBranchReferences_IX_Version", schema: "dbo", table: "VersionBranchReferences", column: "Version");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dependent tables are dropped first, since each holds foreign keys into Branches or
            // StorageVersionManagers. StorageInfoes holds none and can go at any point.
            migrationBuilder.DropTable(name: "BranchCreators", schema: "dbo");
            migrationBuilder.DropTable(name: "GameUserBranches", schema: "dbo");
            migrationBuilder.DropTable(name: "StorageInfoes", schema: "dbo");
            migrationBuilder.DropTable(name: "StoragePairs", schema: "dbo");
            migrationBuilder.DropTable(name: "VersionBranchReferences", schema: "dbo");
            // The referenced tables go last, once nothing points at them. The dbo schema itself is
            // left in place.
            migrationBuilder.DropTable(name: "Branches", schema: "dbo");
            migrationBuilder.DropTable(name: "StorageVersionManagers", schema: "dbo");
        }
    }
}
