/*
 * EF Core context over the complaint tables and the configuration tables for users and
 * permissions. The host supplies the options, and OnModelCreating adds the mappings that the
 * attributes cannot express.
 */
using Microsoft.EntityFrameworkCore;

namespace PQComplaintBL.DBModels
{
    public class PQComplaintDbContext : DbContext
    {
        public PQComplaintDbContext(DbContextOptions<PQComplaintDbContext> options)
            : base(options)
        {
        }
        public DbSet<User> Users { get; set; }
        public DbSet<Permission> Permissions { get; set; }
        public DbSet<RolePermission> RolePermissions { get; set; }
        public DbSet<Document> Documents { get; set; }
        public DbSet<Complaint> Complaints { get; set; }
        public DbSet<ComplaintStatus> ComplaintStatuses { get; set; }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // RolePermission has no [Key], so EF needs this composite key of PERMISSION_ID and
            // ROLE_ID to build the model. Each permission-role pair is one row.
            modelBuilder.Entity<RolePermission>()
                .HasKey(rp => new { rp.PERMISSION_ID, rp.ROLE_ID });

            modelBuilder.Entity<Complaint>()
                .HasOne(c => c.ComplaintStatus)
                .WithMany()
                .HasForeignKey(c => c.statusCode)
                .HasConstraintName("FK_Complaint_Status");
        }
    }
}
