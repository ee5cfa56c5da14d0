// Stand-in for the backend API, written for RalriVan: /api/v1/customer (the customers list, its
// segments, and the customer form).
using DegustApi.Store;
using RalriVan.Shared.Constants;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Exceptions;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Models.Errors;
using RalriVan.Shared.Rules;

namespace DegustApi.Endpoints;

/// <summary>
/// A customer is one phone (digits). The list's order count, amount spent and last order come
/// from the customer's orders that were not cancelled; the address is the one of the last
/// delivery. Segments: Inactive = ordered before but not in the last inactiveDays (30 when not
/// sent), longest gone first; Birthdays = birthday in this month (Brazil), by day; Frequent = two
/// orders or more, most orders first; New = added in the last <see cref="NewDays"/> days, newest
/// first. Without a segment the list is by name. A customer with orders is not deleted.
/// </summary>
public static class CustomerEndpoints
{
    public const int NewDays = 30;
    public const int DefaultInactiveDays = 30;
    private const int FrequentMinimum = 2;

    public static IEndpointRouteBuilder MapCustomerEndpoints(this IEndpointRouteBuilder app)
    {
        var customer = app.MapGroup("/api/v1/customer");

        customer.MapPost("/search", (CustomerFilterRequest filter, DataStore store, TimeProvider clock) => store.Read(s =>
        {
            var now = clock.GetUtcNow();
            var phone = CourierRules.PhoneDigits(filter.Phone);
            var list = s.Customers
                .Where(c => string.IsNullOrWhiteSpace(filter.Name) || c.Name.Contains(filter.Name.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(c => phone.Length == 0 || c.Phone.Contains(phone))
                .Select(c => ListItem(s, c));
            list = filter.Segment switch
            {
                CustomerSegment.Inactive => list
                    .Where(c => c.LastOrderAt < now.AddDays(-(filter.InactiveDays ?? DefaultInactiveDays)))
                    .OrderBy(c => c.LastOrderAt),
                CustomerSegment.Birthdays => list
                    .Where(c => c.BirthMonth == StoreRules.ToBrazil(now).Month)
                    .OrderBy(c => c.BirthDay).ThenBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase),
                CustomerSegment.Frequent => list
                    .Where(c => c.OrderCount >= FrequentMinimum)
                    .OrderByDescending(c => c.OrderCount).ThenByDescending(c => c.TotalSpent),
                CustomerSegment.New => list
                    .Where(c => c.CreatedAt >= now.AddDays(-NewDays))
                    .OrderByDescending(c => c.CreatedAt),
                _ => list.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase),
            };
            return Paging.Page(list, filter.PageIndex, filter.PageSize);
        }));

        customer.MapPost("", (CreateCustomerRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var phone = CourierRules.PhoneDigits(request.Phone);
            var errors = Check(request.Name, request.BirthDay, request.BirthMonth);
            if (!CourierRules.IsValidPhone(phone))
                errors.Add(new(nameof(CreateCustomerRequest.Phone), "Informe o telefone com DDD."));
            ThrowIfAny(errors);
            if (s.Customers.Any(c => c.Phone == phone))
                CustomerException.ThrowCustomerAlreadyExists();
            var c = new CustomerRecord
            {
                Name = request.Name.Trim(),
                Phone = phone,
                BirthDay = request.BirthDay,
                BirthMonth = request.BirthMonth,
                CreatedAt = clock.GetUtcNow(),
            };
            s.Customers.Add(c);
            return c.ToResponse();
        }));

        customer.MapPut("/{id:guid}", (Guid id, UpdateCustomerRequest request, DataStore store, TimeProvider clock) => store.Write(s =>
        {
            var c = s.Customers.FirstOrDefault(x => x.Id == id) ?? throw CustomerException.ThrowCustomerNotFound();
            ThrowIfAny(Check(request.Name, request.BirthDay, request.BirthMonth));
            c.Name = request.Name.Trim();
            c.BirthDay = request.BirthDay;
            c.BirthMonth = request.BirthMonth;
            c.UpdatedAt = clock.GetUtcNow();
            return c.ToResponse();
        }));

        customer.MapDelete("/{id:guid}", (Guid id, DataStore store) =>
        {
            store.Write(s =>
            {
                if (s.Customers.All(c => c.Id != id))
                    CustomerException.ThrowCustomerNotFound();
                if (s.Orders.Any(o => o.CustomerId == id))
                    CustomerException.ThrowCustomerHasOrders();
                s.Customers.RemoveAll(c => c.Id == id);
            });
            return Results.NoContent();
        });

        return app;
    }

    private static CustomerListItemResponse ListItem(DataStore s, CustomerRecord c)
    {
        var orders = s.Orders.Where(o => o.CustomerId == c.Id && o.Status != OrderStatus.Cancelled).ToList();
        var lastDelivery = orders.Where(o => o.IsDelivery).MaxBy(o => o.CreatedAt);
        var address = lastDelivery is null
            ? null
            : DeliveryAddressRules.WithDistrict(
                DeliveryAddressRules.Line(lastDelivery.DeliveryAddress, lastDelivery.DeliveryNumber),
                s.Neighborhoods.FirstOrDefault(n => n.Id == lastDelivery.NeighborhoodId)?.Name);
        return new CustomerListItemResponse(c.Id, c.Name, c.Phone, c.BirthDay, c.BirthMonth, address,
            orders.Count, orders.Sum(o => o.TotalAmount), orders.Count == 0 ? null : orders.Max(o => o.CreatedAt), c.CreatedAt);
    }

    private static List<ErrorDetail> Check(string? name, int? birthDay, int? birthMonth)
    {
        var errors = new List<ErrorDetail>();
        if (string.IsNullOrWhiteSpace(name))
            errors.Add(new(nameof(CreateCustomerRequest.Name), "Informe o nome do cliente."));
        if (!BirthdayRules.IsValid(birthDay, birthMonth))
            errors.Add(new(nameof(CreateCustomerRequest.BirthDay), "Informe o dia e o mês do aniversário."));
        return errors;
    }

    private static void ThrowIfAny(List<ErrorDetail> errors)
    {
        if (errors.Count > 0)
            throw new ValidationException(new ErrorResponse(errors[0].Message, ErrorRespondCode.BAD_REQUEST, errors));
    }
}
