/*
 * Opens the program's SQLite database through Entity Framework Core: four entity sets, each a
 * table, in one file under the local data folder.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using ZenveNo.Contexts;

namespace ZenveNo
{
    /// <summary>
    /// The program's SQLite database, DataBase.sqlite in the data folder.
    /// </summary>
    public class DataBase : DbContext
    {
        public DbSet<SalePorogInfo> Sales { get; set; }
        public DbSet<Purchase> Purchases { get; set; }
        public DbSet<OrderPorogInfo> Orders { get; set; }
        public DbSet<TradeLink> TradeLinks { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // OnConfiguring runs for each new context, so the folder exists before SQLite opens
            // the file; SQLite creates a missing file but not its folder.
            Directory.CreateDirectory(LocalPath.localFolder);
            optionsBuilder.UseSqlite("Data Source=" + Path.Combine(LocalPath.localFolder, "DataBase.sqlite"));
        }
    }
}
