/*
 * Lists user roles, which JSON carries by name rather than by number.
 */
using System.Text.Json.Serialization;

namespace RalriVan.Shared.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum Role
{
    Admin = 1,
    Waiter = 2,
    Developer = 3,
    Chef = 4,
    Courier = 5,
}
