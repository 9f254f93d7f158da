/*
 * Stores events through DomainEventStore inside a transaction of the caller's connection and reads
 * them back with GetStream on a fresh context, as a caller's next request would.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Tests
{
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh in-memory
        /// database, and Dispose closes it.
        /// </summary>
        private readonly SqliteDatabase _database = new SqliteDatabase();

        public void Dispose()
        {
            _database.Dispose();
        }

        [Fact]
        public async Task CommittedEventsComeBackAsTheAggregateStream()
        {
            var userId = new UserIdResolver(() => "user-1").UserId;
            // The check window starts one second back to allow for clock resolution.
            var before = DateTime.UtcNow.AddSeconds(-1);

            // The transaction belongs to the shared connection that the store's context also uses.
            using (var transaction = _database.Connection.BeginTransaction())
            {
                var store = new DomainEventStore(_database.NewContext());
                // One call covers two aggregates: p1's OrderCreated and InvoiceAttached get
                // sequences 1 and 2, and p2's event gets 1. The whole call shares one timestamp
                // and one correlation id.
                await store.StoreStreamAsync(transaction, userId,
                    new OrderCreated("p1") { Total = 10m },
                    new OrderCreated("p2"),
                    new InvoiceAttached("p1") { FileName = "nf.pdf" });
                transaction.Commit();
            }

            // A fresh context makes the read come from the database rather than from entities the
            // first context is tracking.
            var stream = await new DomainEventStore(_database.NewContext()).GetStream("Order", "p1");

            Assert.Equal(new[] { 1, 2 }, stream.Select(e => e.Sequence));
            Assert.All(stream, e => Assert.Equal("user-1", e.UserId));
            Assert.Single(stream.Select(e => e.Timestamp).Distinct());
            Assert.Single(stream.Select(e => e.CorrelationId).Distinct());
            Assert.InRange(stream[0].Timestamp, before, DateTime.UtcNow.AddSeconds(1));
            // Type holds the event's full CLR type name.
            Assert.Equal(typeof(InvoiceAttached).FullName, stream[1].Type);
            var payload = JObject.Parse(stream[1].Payload);
            Assert.Equal("nf.pdf", (string)payload["FileName"]);
            // Aggregate and AggregateId live in their own columns and are left out of the payload.
            Assert.Null(payload["AggregateId"]);
            Assert.Null(payload["Aggregate"]);

            var other = Assert.Single(await new DomainEventStore(_database.NewContext()).GetStream("Order", "p2"));
            Assert.Equal(1, other.Sequence);
            // The p2 event carries the same correlation id as p1's events, because both came from
            // the same call.
            Assert.Equal(stream[0].CorrelationId, other.CorrelationId);
        }

        [Fact]
        public async Task StreamIsOrderedByTimestampThenSequence()
        {
            var store = new DomainEventStore(_database.NewContext());
            await store.StoreStreamAsync(null, new OrderCreated("p1"), new InvoiceAttached("p1"));
            var earlier = DateTime.UtcNow.AddHours(-1);
            using (var context = _database.NewContext())
            {
                // These two rows are one hour older and are added in reverse order, so only
                // ordering by sequence puts A before B.
                context.DomainEvents.Add(new DomainEventEntry("Order", "p1", earlier, 2, "old", "{}", "B", null));
                context.DomainEvents.Add(new DomainEventEntry("Order", "p1", earlier, 1, "old", "{}", "A", null));
                await context.SaveChangesAsync();
            }

            var stream = await new DomainEventStore(_database.NewContext()).GetStream("Order", "p1");

            // The older rows come first even though they were inserted last, which shows the order
            // is timestamp then sequence, not insertion order.
            Assert.Equal(new[] { "A", "B", typeof(OrderCreated).FullName, typeof(InvoiceAttached).FullName },
                stream.Select(e => e.Type));
        }

        [Fact]
        public async Task RolledBackSaveLeavesNoRows()
        {
            using (var transaction = _database.Connection.BeginTransaction())
            {
                await new DomainEventStore(_database.NewContext()).StoreStreamAsync(transaction, new OrderCreated("p1"));
                // Rolling back has to discard what the store wrote inside the caller's
                // transaction.
                transaction.Rollback();
            }

            Assert.Empty(await new DomainEventStore(_database.NewContext()).GetStream("Order", "p1"));
        }

        [Fact]
        public async Task BlankAggregateIdThrowsAndSavesNothing()
        {
            var store = new DomainEventStore(_database.NewContext());

            // The blank id " " is in the second event, yet the check below expects that the valid
            // first event was not saved either.
            await Assert.ThrowsAsync<InvalidOperationException>(
                () => store.StoreStreamAsync(null, new OrderCreated("p1"), new OrderCreated(" ")));

            Assert.Empty(await new DomainEventStore(_database.NewContext()).GetStream("Order", "p1"));
        }

        [Fact]
        public async Task InMemoryProviderStoresWithoutTransaction()
        {
            // A unique database name keeps this test apart from the others. A null transaction is
            // passed because this provider has no relational transaction.
            var options = new DbContextOptionsBuilder<DomainEventContext>()
                .UseInMemoryDatabase(Guid.NewGuid().ToString()).Options;

            await new DomainEventStore(new DomainEventContext(options)).StoreStreamAsync(null, "user-1", new OrderCreated("p1"));

            var entry = Assert.Single(await new DomainEventStore(new DomainEventContext(options)).GetStream("Order", "p1"));
            Assert.Equal("user-1", entry.UserId);
            // The timestamp has to come back marked as UTC.
            Assert.Equal(DateTimeKind.Utc, entry.Timestamp.Kind);
        }
    }
}
