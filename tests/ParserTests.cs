/*
 * Turns a stored stream into the activity log through DomainEventParser, with the test's own
 * denormalizers and user lookup, with and without a search.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Each call builds its own in-memory database, so the tests share no rows.
        /// </summary>
        private static async Task<System.Collections.Generic.List<CorrelatedDisplableEvents>> ParseAsync(string search = null)
        {
            using var database = new SqliteDatabase();
            var store = new DomainEventStore(database.NewContext());
            // The four events of this call get sequences 1 to 4 and carry user "user-1".
            await store.StoreStreamAsync(null, "user-1",
                new OrderCreated("p1") { Total = 1234.5m },
                new OrderViewed("p1"),
                new InvoiceAttached("p1") { FileName = "nf.pdf" },
                new NoteAdded("p1") { Text = "Entregar cedo" });
            // The second save holds only an OrderViewed and has no user.
            await store.StoreStreamAsync(null, new OrderViewed("p1"));

            var entries = await new DomainEventStore(database.NewContext()).GetStream("Order", "p1");
            var parser = new DomainEventParser(new DenormalizerProvider(), new UserProvider());
            return search == null
                ? await parser.ParseStreamAsDisplableEvents(entries)
                : await parser.ParseStreamAsDisplableEvents(entries, search);
        }

        [Fact]
        public async Task StreamBecomesLabeledActivityLog()
        {
            // Only one group is expected, because the second save's only event has no description
            // or denormalizer and drops out.
            var group = Assert.Single(await ParseAsync());

            Assert.Equal("user-1", group.UserId);
            Assert.Equal("Maria", group.UserName);
            Assert.Equal(new[] { "Pedido criado", "Nota fiscal anexada", "Observação" }, group.Events.Select(e => e.Description));
            // Sequence 2, the OrderViewed, is missing, and the remaining events keep their stored
            // numbers.
            Assert.Equal(new[] { 1, 3, 4 }, group.Events.Select(e => e.Sequence));

            var order = group.Events[0].Properties;
            Assert.Equal("Total", order["Total"].Description);
            // With N2, 1234.5 has two decimals and a group separator.
            Assert.Equal("1.234,50", order["Total"].Value);
            Assert.Equal("Nenhum", order["Coupon"].Value);

            var invoice = group.Events[1].Properties;
            Assert.Equal("Arquivo", invoice["FileName"].Description);
            Assert.Equal("NF.PDF", invoice["FileName"].Value);
            var download = Assert.IsType<DisplableEventPropertyWithLink>(invoice["Download"]);
            Assert.Equal("Baixar", download.Description);
            // The link property's Value is the original file name, not the upper-cased one.
            Assert.Equal("nf.pdf", download.Value);
            Assert.Equal("/pedidos/p1/nf.pdf", download.Link);

            Assert.Equal("Entregar cedo", group.Events[2].Properties["Text"].Value);
        }

        [Fact]
        public async Task SearchKeepsMatchingDescriptionsAndEventsWithoutOne()
        {
            var group = Assert.Single(await ParseAsync("PEDIDO"));

            // "PEDIDO" matches "Pedido criado" regardless of case. InvoiceAttached ("Anexo") is
            // dropped, while NoteAdded, which has no description of its own, stays and shows its
            // view's label.
            Assert.Equal(new[] { "Pedido criado", "Observação" }, group.Events.Select(e => e.Description));
        }
    }
}
