/*
 * Records the Entity Framework Core model that migrations were last built against: four entity
 * types with SQLite column types TEXT, REAL and INTEGER, in the tables Orders, Purchases, Sales
 * and TradeLinks. When a new migration is added, EF Core compares this snapshot with the current
 * model to find what changed. Only mapped properties appear, so NotMapped members such as
 * price_info, porog_info and tradelink have no columns here.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using ZenveNo;

namespace ZenveNo.Migrations
{
    /// <summary>
    /// Binds this snapshot to the DataBase context, so migrations for that context use it.
    /// </summary>
    [DbContext(typeof(DataBase))]
    internal class DataBaseModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.3");

            // Entities are named by their full type name as a string. OrderPorogInfo is keyed by
            // id in the Orders table and, unlike SalePorogInfo, has only max_price.
            modelBuilder.Entity("ZenveNo.Contexts.OrderPorogInfo", b =>
                {
                    b.Property<string>("id")
                        .HasColumnType("TEXT");

                    b.Property<double>("max_price")
                        .HasColumnType("REAL");

                    b.Property<string>("name")
                        .HasColumnType("TEXT");

                    b.Property<string>("steamid")
                        .HasColumnType("TEXT");

                    b.Property<string>("trade_link_name")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.ToTable("Orders");
                });

            // These columns match the mapped members of Purchase: the composite text id, count,
            // name and steamid.
            modelBuilder.Entity("ZenveNo.Contexts.Purchase", b =>
                {
                    b.Property<string>("id")
                        .HasColumnType("TEXT");

                    b.Property<int>("count")
                        .HasColumnType("INTEGER");

                    b.Property<string>("name")
                        .HasColumnType("TEXT");

                    b.Property<string>("steamid")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.ToTable("Purchases");
                });

            // The Sales table stores SalePorogInfo with both bounds. The Sale class itself has no
            // entity in this model.
            modelBuilder.Entity("ZenveNo.Contexts.SalePorogInfo", b =>
                {
                    b.Property<string>("id")
                        .HasColumnType("TEXT");

                    b.Property<double>("max_price")
                        .HasColumnType("REAL");

                    b.Property<double>("min_price")
                        .HasColumnType("REAL");

                    b.Property<string>("name")
                        .HasColumnType("TEXT");

                    b.Property<string>("steamid")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.ToTable("Sales");
                });

            modelBuilder.Entity("ZenveNo.Contexts.TradeLink", b =>
                {
                    // The Guid key is stored as TEXT, and ValueGeneratedOnAdd lets EF Core create
                    // it when a row is inserted.
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("name")
                        .HasColumnType("TEXT");

                    b.Property<string>("partner")
                        .HasColumnType("TEXT");

                    b.Property<string>("token")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.ToTable("TradeLinks");
                });
        }
    }
}
