/*
 * Maps DomainEventEntry to the DomainEvent table, optionally under a schema given at construction,
 * and runs queries without change tracking so loaded entries stay detached. OnModelCreating
 * applies the schema first and then hands the column and index rules to the overridable
 * ConfigureDomainEventEntry.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations.Schema;
using Brirelia.BuildingBlocks.DomainEvents.Store.Helpers;

namespace Brirelia.BuildingBlocks.DomainEvents.Store
{
    public class DomainEventContext : DbContext
    {
        public IDbContextSchema Schema { get; }

        public virtual DbSet<DomainEventEntry> DomainEvents { get; set; }

        public DomainEventContext(DbContextOptions<DomainEventContext> options, IDbContextSchema schema = null) : base(options)
        {
            Schema = schema;
            // Only queries are affected: entries passed to Add are still tracked and written by
            // SaveChanges.
            ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // A null schema or an empty name leaves the provider's default schema in place.
            if (Schema != null && !string.IsNullOrEmpty(Schema.Name))
            {
                builder.HasDefaultSchema(Schema.Name);
            }

            builder.Entity<DomainEventEntry>(ConfigureDomainEventEntry);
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

            // The composite index serves GetStream's filter on aggregate plus id, and the
            // Timestamp index serves ordering and lookup by time.
            builder.HasIndex(e => new { e.Aggregate, e.AggregateId });
            builder.HasIndex(e => new { e.AggregateId });
            builder.HasIndex(e => new { e.Timestamp });
        }
    }
}
