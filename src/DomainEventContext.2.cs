using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventContext : DbContext
    {
        public IDbContextSchema Schema { get; }
        public virtual DbSet<DomainEventEntry> DomainEvents { get; set; }

        public DomainEventContext(DbContextOptions<DomainEventContext> options, IDbContextSchema schema = null) : base(options)
        {
            this.Schema = schema;
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            if (Schema != null && !string.IsNullOrEmpty(Schema.Name))
                builder.HasDefaultSchema(Schema.Name);

            builder.Entity<DomainEventEntry>(this.ConfigureDomainEventEntry);
        }

        public virtual void ConfigureDomainEventEntry(EntityTypeBuilder<DomainEventEntry> builder)
        {
            builder.ToTable("DomainEvent");
            builder.HasKey(e => e.Id);
            builder.Property(e => e.Id).ValueGeneratedOnAdd().IsRequired();
            builder.Property(e => e.UserId).HasMaxLength(50);
            builder.Property(e => e.Type).IsRequired();
            builder.Property(e => e.Payload).IsRequired();
            builder.Property(e => e.Timestamp).IsRequired();
            builder.Property(e => e.Sequence).IsRequired();
            builder.Property(e => e.AggregateId).HasMaxLength(50).IsRequired();
            builder.Property(e => e.CorrelationId).HasMaxLength(50).IsRequired();
            builder.Property(e => e.Aggregate).HasMaxLength(250).IsRequired();
        }
    }
}
