/*
 * Runs DomainEventMigrator through EF Core's SQL Server provider over the stand-in connection, and
 * scripts the migrations of the design-time factory's context.
 */
using Brirelia.BuildingBlocks.DomainEvents.Store.Stubs;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Xunit;

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Tests
{
    public class MigrationTests
    {
        [Fact]
        public void MigratorCreatesTheTableUnderTheSchema()
        {
            // No server is contacted, and each command EF Core sends is only recorded as text.
            var standIn = new SqlServerStandIn();

            new DomainEventMigrator(new DbContextSchema("events")).ApplyMigration(standIn);

            var sql = string.Join("\n", standIn.Commands);
            Assert.Contains("CREATE SCHEMA [events]", sql);
            // The history table is also expected under the schema, with this name.
            Assert.Contains("CREATE TABLE [events].[_EFMigrationHistory]", sql);
            Assert.Contains("CREATE TABLE [events].[DomainEvent]", sql);
            Assert.Contains("[Aggregate] nvarchar(250) NOT NULL", sql);
            Assert.Contains("[UserId] nvarchar(50) NULL", sql);
            Assert.Contains("ON [events].[DomainEvent] ([Aggregate], [AggregateId])", sql);
            Assert.Contains("ON [events].[DomainEvent] ([AggregateId])", sql);
            Assert.Contains("ON [events].[DomainEvent] ([Timestamp])", sql);
            // This row records the migration as applied.
            Assert.Contains("INSERT INTO [events].[_EFMigrationHistory]", sql);
        }

        [Fact]
        public void DesignTimeContextScriptsTheTableWithoutSchema()
        {
            // No schema is expected for this context, so InitialDomainEvent skips EnsureSchema and
            // creates the table in the default schema.
            using var context = new DomainEventContextDesignTimeFactory().CreateDbContext(new string[0]);

            // GenerateScript only builds SQL text and runs none of it.
            var script = context.GetService<IMigrator>().GenerateScript();

            Assert.Contains("CREATE TABLE [DomainEvent]", script);
            Assert.DoesNotContain("CREATE SCHEMA", script);
        }
    }
}
