/*
 * The first migration: the DomainEvent table as DomainEventContext maps it, with its three
 * indexes, under the name of the IDbContextSchema that DbSchemaAwareMigrationAssembly hands in,
 * and under the default schema when the context has none.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Migrations
{
    /// <inheritdoc />
    public partial class InitialDomainEvent : Migration
    {
        /// <summary>
        /// The value may be null, because DbSchemaAwareMigrationAssembly passes the context's
        /// Schema as it stands.
        /// </summary>
        private readonly IDbContextSchema _schema;

        public InitialDomainEvent(IDbContextSchema schema)
        {
            _schema = schema;
        }

        /// <summary>
        /// A null schema object, a null name and an empty name all map to null, which
        /// MigrationBuilder reads as the provider's default schema. For example, "events" gives
        /// [events].[DomainEvent], while "" gives [DomainEvent] with no CREATE SCHEMA.
        /// </summary>
        private string Schema => string.IsNullOrEmpty(_schema?.Name) ? null : _schema.Name;

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A named schema has to exist before CreateTable places the table in it.
            if (Schema != null)
            {
                migrationBuilder.EnsureSchema(name: Schema);
            }

            // The column types are SQL Server types, and the identity annotation "1, 1" numbers Id
            // from 1 in steps of 1. Aggregate allows 250 characters and AggregateId, UserId and
            // CorrelationId allow 50. UserId is the only nullable column.
            migrationBuilder.CreateTable(
                name: "DomainEvent",
                schema: Schema,
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Aggregate = table.Column<string>(type: "nvarchar(250)", maxLength: 250, nullable: false),
                    AggregateId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Type = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Payload = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UserId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: true),
                    Sequence = table.Column<int>(type: "int", nullable: false),
                    CorrelationId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DomainEvent", x => x.Id);
                });

            // This composite index covers the same Aggregate and AggregateId pair that GetStream
            // takes.
            migrationBuilder.CreateIndex(
                name: "IX_DomainEvent_Aggregate_AggregateId",
                schema: Schema,
                table: "DomainEvent",
                columns: new[] { "Aggregate", "AggregateId" });

            migrationBuilder.CreateIndex(
                name: "IX_DomainEvent_AggregateId",
                schema: Schema,
                table: "DomainEvent",
                column: "AggregateId");

            // Timestamp is the first key of the order in which a stream is read back, as
            // StoreTests checks.
            migrationBuilder.CreateIndex(
                name: "IX_DomainEvent_Timestamp",
                schema: Schema,
                table: "DomainEvent",
                column: "Timestamp");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes, but the schema made by EnsureSchema
            // stays.
            migrationBuilder.DropTable(
                name: "DomainEvent",
                schema: Schema);
        }
    }
}
