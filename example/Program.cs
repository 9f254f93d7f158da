/*
 * The library's caller in short: stores two saves of an order's events in SQLite, each inside a
 * transaction of its own connection, reads the order's stream back and prints its activity log,
 * narrowed by the first argument when one is given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Brirelia.BuildingBlocks.DomainEvents.Store;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

// Every connection opened with this string reaches the same named in-memory database through
// SQLite's shared cache, so rows committed by a SaveAsync connection can be read through the
// database connection.
const string connectionString = "Data Source=example;Mode=Memory;Cache=Shared";

// Passing an open connection makes EF Core use it instead of opening its own, and EF Core does not
// close a connection it did not open.
DomainEventContext NewContext(SqliteConnection connection)
{
    return new DomainEventContext(new DbContextOptionsBuilder<DomainEventContext>().UseSqlite(connection).Options);
}

// A null userId calls the overload without a user id. The transaction is committed only after
// StoreStreamAsync finishes; if that call throws, disposal rolls back the uncommitted transaction
// and the save leaves no rows.
async Task SaveAsync(string userId, params DomainEvent[] events)
{
    using var connection = new SqliteConnection(connectionString);
    connection.Open();
    using var transaction = connection.BeginTransaction();
    var store = new DomainEventStore(NewContext(connection));
    if (userId == null)
    {
        await store.StoreStreamAsync(transaction, events);
    }
    else
    {
        await store.StoreStreamAsync(transaction, userId, events);
    }
    transaction.Commit();
}

// The database lives as long as this connection stays open.
using var database = new SqliteConnection(connectionString);
database.Open();
// EnsureCreated builds the tables from the model without running migrations, and it must come
// before either save.
NewContext(database).Database.EnsureCreated();

var userIdResolver = new UserIdResolver(() => "ana");
await SaveAsync(userIdResolver.UserId, new OrderPlaced("1001") { Customer = "Loja Central", Total = 1234.5m });
// No user id is passed here, so UserProvider shows this save's user as "Sistema".
await SaveAsync(null, new ReceiptAttached("1001") { FileName = "recibo.pdf" });

var entries = await new DomainEventStore(NewContext(database)).GetStream("Order", "1001");
var parser = new DomainEventParser(new DenormalizerProvider(), new UserProvider());
// With an argument, the log is narrowed by a search; ParserTests shows the search matching the
// event class's Display description case-insensitively and keeping events whose class has no
// description.
var log = args.Length > 0
    ? await parser.ParseStreamAsDisplableEvents(entries, args[0])
    : await parser.ParseStreamAsDisplableEvents(entries);

foreach (var group in log)
{
    Console.WriteLine($"{group.Timestamp:yyyy-MM-dd HH:mm:ss} {group.UserName}");
    foreach (var displableEvent in group.Events)
    {
        Console.WriteLine($"  {displableEvent.Description}");
        foreach (var property in displableEvent.Properties.Values)
        {
            // For a DomainEventPropertyLink property, the value is the link's file name, so the
            // receipt prints as "Arquivo: recibo.pdf (/pedidos/1001/recibo.pdf)".
            var link = property is DisplableEventPropertyWithLink withLink ? $" ({withLink.Link})" : string.Empty;
            Console.WriteLine($"    {property.Description}: {property.Value}{link}");
        }
    }
}

/// <summary>
/// The Display description labels the event in the log, Name labels each property, and N2 prints
/// Total with two decimals and group separators.
/// </summary>
[Display(Description = "Pedido realizado")]
public class OrderPlaced : DomainEvent
{
    public OrderPlaced(string orderId) : base("Order", orderId)
    {
    }

    [Display(Name = "Cliente")]
    public string Customer { get; set; }

    [Display(Name = "Total")]
    [DisplayFormat(DataFormatString = "N2")]
    public decimal Total { get; set; }
}

/// <summary>
/// The class has no Display description, so its label and properties come from ReceiptView through
/// ReceiptDenormalizer.
/// </summary>
public class ReceiptAttached : DomainEvent
{
    public ReceiptAttached(string orderId) : base("Order", orderId)
    {
    }

    public string FileName { get; set; }
}

[Display(Description = "Recibo anexado")]
public class ReceiptView : IDenormalizedDomainEvent
{
    [Display(Name = "Arquivo")]
    public DomainEventPropertyLink File { get; set; }
}

public class ReceiptDenormalizer : IDomainEventDenormalizer<ReceiptAttached>
{
    public Task<IDenormalizedDomainEvent> Denormalize(ReceiptAttached @event)
    {
        var link = new DomainEventPropertyLink { FileName = @event.FileName, Link = $"/pedidos/{@event.AggregateId}/{@event.FileName}" };
        return Task.FromResult<IDenormalizedDomainEvent>(new ReceiptView { File = link });
    }
}

public class DenormalizerProvider : IDomainEventDenormalizerProvider
{
    public IDomainEventDenormalizer<TDomainEvent> GetDenormalizerFor<TDomainEvent>() where TDomainEvent : DomainEvent
    {
        // ReceiptDenormalizer implements the interface only for ReceiptAttached, so the as cast
        // gives null for every other event type.
        return new ReceiptDenormalizer() as IDomainEventDenormalizer<TDomainEvent>;
    }
}

public class UserProvider : IDomainEventUserProvider
{
    private readonly Dictionary<string, string> _names = new Dictionary<string, string> { ["ana"] = "Ana Souza" };

    public Task<DomainEventUser> GetUser(string id)
    {
        // The id != null test is needed because Dictionary.TryGetValue throws on a null key. A
        // null id or an unknown id shows as "Sistema", and "ana" shows as "Ana Souza".
        return Task.FromResult(new DomainEventUser(id, id != null && _names.TryGetValue(id, out var name) ? name : "Sistema"));
    }
}
