/*
 * EF Core migration that adds a dbo table holding one Roles byte per branch and user pair, tied to
 * Branches by a cascading foreign key. Up creates the table with its keys and then a BranchId
 * index, and Down reverses it.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Sellerix.Storage.DAL.Repository.NpgsqlEF.Migrations
{
    /// <inheritdoc />
    public partial class AddApplicationUserBranchRoleTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Roles is a byte stored as smallint, because PostgreSQL has no one-byte integer type.
            migrationBuilder.CreateTable(
                name: "ApplicationUserBranchRoles",
                schema: "dbo",
                columns: table => new
                {
                    BranchId = table.Column<int>(type: "integer", nullable: false),
                    ApplicationUserId = table.Column<string>(type: "text", nullable: false),
                    ApplicationUserName = table.Column<string>(type: "text", nullable: true),
                    Roles = table.Column<byte>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows one row per branch and user, so all of that pair's
                    // roles share one Roles value.
                    table.PrimaryKey("PK_dbo.ApplicationUserBranchRoles", x => new { x.BranchId, x.ApplicationUserId });
                    // Deleting a Branches row also deletes its rows here instead of being blocked
                    // by them.
                    table.ForeignKey(
                        name: "FK_ApplicationUserBranchRoles_Branches_BranchId",
                        column: x => x.BranchId,
                        principalSchema: "dbo",
                        principalTable: "Branches",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "ApplicationUserBranchRoles_IX_BranchId",
                schema: "dbo",
                table: "ApplicationUserBranchRoles",
                column: "BranchId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its keys and index, so Down needs no separate drops,
            // but any stored role rows are lost.
            migrationBuilder.DropTable(
                name: "ApplicationUserBranchRoles",
                schema: "dbo");
        }
    }
}
