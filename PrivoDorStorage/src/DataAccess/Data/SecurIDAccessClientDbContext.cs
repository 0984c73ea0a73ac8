using Microsoft.EntityFrameworkCore;
using PrivoDor.Storage.DataAccess.Models;

namespace PrivoDor.Storage.DataAccess.Data
{
    /// <summary>
    /// EF Core context over the app's local settings file (SQLite). Every table but Notifications
    /// holds at most one row.
    /// </summary>
    internal class SecurIDAccessClientDbContext : DbContext
    {
        private readonly string _connectionString;

        public SecurIDAccessClientDbContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<AuthenticatorsListModel> AuthenticatorsList { get; set; }
        public DbSet<EulaModel> EulaSettings { get; set; }
        public DbSet<DbUpdatePolicyModel> LastPolicyUpdate { get; set; }
        public DbSet<DbPinManagementModel> PinManagement { get; set; }
        public DbSet<PushNotificationChannelModel> PushNotificationChannel { get; set; }
        public DbSet<NotificationModel> Notifications { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Table names are fixed here so they stay stable if the model classes are renamed.
            modelBuilder.Entity<AuthenticatorsListModel>().ToTable("AuthenticatorsList");
            modelBuilder.Entity<EulaModel>().ToTable("EulaSettings");
            modelBuilder.Entity<DbUpdatePolicyModel>().ToTable("LastPolicyUpdate");
            modelBuilder.Entity<DbPinManagementModel>().ToTable("PinManagement");
            modelBuilder.Entity<PushNotificationChannelModel>().ToTable("PushNotificationChannel");
            modelBuilder.Entity<NotificationModel>().ToTable("Notifications")
                .HasIndex(x => x.RefID);
        }
    }
}
