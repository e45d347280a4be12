using Agent.Plugins.K8sTopologySync.Models.Resources;
using Microsoft.EntityFrameworkCore;

namespace Agent.Plugins.K8sTopologySync.SqliteDbContext
{
    /// <summary>
    /// Represents a DbContext that manages resources of type <typeparamref name="TStoredResource"/> and <typeparamref name="TObtainedResource"/> in a SQLite database.
    /// </summary>
    /// <typeparam name="TStoredResource">The type of resource that is stored in the database.</typeparam>
    /// <typeparam name="TObtainedResource">The type of resource that is obtained from the database.</typeparam>
    internal class ResourceContext<TStoredResource, TObtainedResource> : DbContext
        where TStoredResource : Resource
        where TObtainedResource : Resource
    {
        private readonly string _dbPath;

        public virtual DbSet<TStoredResource> StoredResources => Set<TStoredResource>();
        public virtual DbSet<TObtainedResource> ObtainedResources => Set<TObtainedResource>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceContext{TStoredResource, TObtainedResource}"/> class.
        /// </summary>
        /// <param name="dbPath">The path to the SQLite database.</param>
        public ResourceContext(string dbPath)
        {
            _dbPath = dbPath;
            // EnsureCreated does nothing when the database already exists, so a file created
            // earlier for another resource pair would lack these tables. The two checks below
            // cover that case.
            this.Database.EnsureCreated();
            this.CheckTableExistsAndCreateIfMissing<TStoredResource>();
            this.CheckTableExistsAndCreateIfMissing<TObtainedResource>();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseSqlite($"Data Source = {_dbPath}");

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<TStoredResource>()
                .HasKey(vf => new { vf.Uid });

            modelBuilder.Entity<TObtainedResource>()
                .HasKey(vf => new { vf.Uid });
        }

        /// <summary>
        /// Checks whether the table for the specified type exists in the database and create it if it doesn't.
        /// </summary>
        /// <typeparam name="T">The type of resource for which to check the table.</typeparam>
        private void CheckTableExistsAndCreateIfMissing<T>()
            where T : Resource
        {
            // T is always one of the two entity types registered in OnModelCreating, so the lookup
            // finds it. The brackets quote the table name.
            var table = $"[{ this.Model.FindEntityType(typeof(T)).GetTableName()}]";

            // Check if the table exists

            try
            {
                // Any exception from this probe is taken to mean the table is missing.
                this.Database.ExecuteSqlRaw($"SELECT 1 FROM {table}");
            }
            catch (Exception)
            {
                // Table doesn't exist, send the create script
                var createScript = this.Database
                    .GenerateCreateScript()
                    .Replace(" TABLE ", " TABLE IF NOT EXISTS ");

                this.Database.ExecuteSqlRaw(createScript);
            }
        }
    }
}
