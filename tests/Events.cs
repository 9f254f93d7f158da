/*
 * Events, denormalizers and a user lookup as a caller of the library writes them, and a SQLite
 * database in memory that the store tests share across contexts.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Brirelia.BuildingBlocks.DomainEvents.Store.Tests
{
    /// <summary>
    /// The Display description "Pedido criado" is the text that the search in ParserTests matches.
    /// </summary>
    [Display(Description = "Pedido criado")]
    public class OrderCreated : DomainEvent
    {
        public OrderCreated(string orderId) : base("Order", orderId)
        {
        }

        [Display(Name = "Total")]
        [DisplayFormat(DataFormatString = "N2")]
        public decimal Total { get; set; }

        /// <summary>
        /// With NullDisplayText, a null Coupon shows as "Nenhum" in the parser test.
        /// </summary>
        [Display(Name = "Cupom")]
        [DisplayFormat(NullDisplayText = "Nenhum")]
        public string Coupon { get; set; }
    }

    /// <summary>
    /// The log shows InvoiceView's description, while the search is checked against "Anexo", so
    /// searching "PEDIDO" drops this event.
    /// </summary>
    [Display(Description = "Anexo")]
    public class InvoiceAttached : DomainEvent
    {
        public InvoiceAttached(string orderId) : base("Order", orderId)
        {
        }

        [Display(Name = "Nome")]
        public string FileName { get; set; }
    }

    [Display(Description = "Nota fiscal anexada")]
    public class InvoiceView : IDenormalizedDomainEvent
    {
        [Display(Name = "Arquivo")]
        public string FileName { get; set; }

        /// <summary>
        /// The parser turns this property into a DisplableEventPropertyWithLink whose Value is the
        /// link's FileName and whose Link is the link's Link.
        /// </summary>
        [Display(Name = "Baixar")]
        public DomainEventPropertyLink Download { get; set; }
    }

    /// <summary>
    /// The class has no description of its own, so it appears in the log only through NoteView.
    /// </summary>
    public class NoteAdded : DomainEvent
    {
        public NoteAdded(string orderId) : base("Order", orderId)
        {
        }

        public string Text { get; set; }
    }

    [Display(Description = "Observação")]
    public class NoteView : IDenormalizedDomainEvent
    {
        [Display(Name = "Texto")]
        public string Text { get; set; }
    }

    /// <summary>
    /// OrderViewed has neither a description nor a denormalizer, and the parser test expects it to
    /// be missing from the log.
    /// </summary>
    public class OrderViewed : DomainEvent
    {
        public OrderViewed(string orderId) : base("Order", orderId)
        {
        }
    }

    public class InvoiceDenormalizer : IDomainEventDenormalizer<InvoiceAttached>
    {
        public Task<IDenormalizedDomainEvent> Denormalize(InvoiceAttached @event)
        {
            // Upper-casing the name lets the test tell the view's value "NF.PDF" apart from the
            // link's "nf.pdf".
            return Task.FromResult<IDenormalizedDomainEvent>(new InvoiceView
            {
                FileName = @event.FileName.ToUpper(),
                Download = new DomainEventPropertyLink
                {
                    FileName = @event.FileName,
                    Link = $"/pedidos/{@event.AggregateId}/{@event.FileName}"
                }
            });
        }
    }

    public class NoteDenormalizer : IDomainEventDenormalizer<NoteAdded>
    {
        public Task<IDenormalizedDomainEvent> Denormalize(NoteAdded @event)
        {
            return Task.FromResult<IDenormalizedDomainEvent>(new NoteView { Text = @event.Text });
        }
    }

    public class DenormalizerProvider : IDomainEventDenormalizerProvider
    {
        public IDomainEventDenormalizer<TDomainEvent> GetDenormalizerFor<TDomainEvent>() where TDomainEvent : DomainEvent
        {
            // Any type other than the two handled here gets null back. The as cast works because
            // each denormalizer implements the interface only for its own event.
            object denormalizer = null;
            if (typeof(TDomainEvent) == typeof(InvoiceAttached))
            {
                denormalizer = new InvoiceDenormalizer();
            }
            else if (typeof(TDomainEvent) == typeof(NoteAdded))
            {
                denormalizer = new NoteDenormalizer();
            }
            return denormalizer as IDomainEventDenormalizer<TDomainEvent>;
        }
    }

    public class UserProvider : IDomainEventUserProvider
    {
        public Task<DomainEventUser> GetUser(string id)
        {
            // Every non-null id is shown as "Maria", and a null id is shown as "Sistema".
            return Task.FromResult(new DomainEventUser(id, id == null ? "Sistema" : "Maria"));
        }
    }

    /// <summary>
    /// A ":memory:" database lives only as long as this one connection. Every context from
    /// NewContext reuses the connection, so all of them see the same rows, and Dispose drops the
    /// data.
    /// </summary>
    public sealed class SqliteDatabase : IDisposable
    {
        public SqliteDatabase()
        {
            Connection = new SqliteConnection("Data Source=:memory:");
            Connection.Open();
            NewContext().Database.EnsureCreated();
        }

        public SqliteConnection Connection { get; }

        public DomainEventContext NewContext()
        {
            // Passing the open connection rather than a connection string is what keeps all
            // contexts on this one database.
            var options = new DbContextOptionsBuilder<DomainEventContext>().UseSqlite(Connection).Options;
            return new DomainEventContext(options);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
