/*
 * Builds the database's first schema: Up creates the Orders, Purchases, Sales and TradeLinks
 * tables, and Down drops them again. Each table's columns carry the names of the entity's stored
 * properties, and each table's key is its id column. Nullable follows the property type: double
 * and int columns are NOT NULL, while string columns accept null.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZenveNo.Migrations
{
    /// <summary>
    /// Creates the four tables of DataBaseModelSnapshot.
    /// </summary>
    [DbContext(typeof(DataBase))]
    [Migration("20200401000000_Initial")]
    public class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Orders holds OrderPorogInfo rows: max_price and trade_link_name per order, keyed by
            // the string id.
            migrationBuilder.CreateTable(
                name: "Orders",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    max_price = table.Column<double>(type: "REAL", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    steamid = table.Column<string>(type: "TEXT", nullable: true),
                    trade_link_name = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Orders", x => x.id));

            // count is the only non-text value here; it is an INTEGER that cannot be null.
            migrationBuilder.CreateTable(
                name: "Purchases",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    count = table.Column<int>(type: "INTEGER", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    steamid = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Purchases", x => x.id));

            // Sales holds only SalePorogInfo's stored properties; use, my_send_count and porog are
            // NotMapped and get no column. The key is steamid + "_" + name, so steamid 7656 and
            // item AK give id 7656_AK, one row per account and item.
            migrationBuilder.CreateTable(
                name: "Sales",
                columns: table => new
                {
                    id = table.Column<string>(type: "TEXT", nullable: false),
                    max_price = table.Column<double>(type: "REAL", nullable: false),
                    min_price = table.Column<double>(type: "REAL", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    steamid = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_Sales", x => x.id));

            // The Guid key is stored by the SQLite provider as TEXT, so lookups compare the Guid's
            // text form.
            migrationBuilder.CreateTable(
                name: "TradeLinks",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    partner = table.Column<string>(type: "TEXT", nullable: true),
                    token = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_TradeLinks", x => x.id));
        }

        /// <summary>
        /// No table here references another, so the drop order carries no constraint.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "Orders");
            migrationBuilder.DropTable(name: "Purchases");
            migrationBuilder.DropTable(name: "Sales");
            migrationBuilder.DropTable(name: "TradeLinks");
        }
    }
}
