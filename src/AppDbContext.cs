/*
 * EF Core context backed by a SQLite file, app.db, kept in the MAUI per-app data directory.
 */
using Microsoft.EntityFrameworkCore;

namespace ProjectStoryBinMaker;

public class AppDbContext : DbContext
{
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var dbPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "app.db");
        optionsBuilder.UseSqlite($"Filename={dbPath}");
    }
}
