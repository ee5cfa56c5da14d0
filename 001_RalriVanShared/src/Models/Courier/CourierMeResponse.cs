/*
 * Immutable courier profile with name, phone, availability flag and store name; LogoUrl is
 * optional and defaults to null when it is omitted.
 */
using System;

namespace RalriVan.Shared.Models.Courier;

public record CourierMeResponse(
    Guid Id,
    string Name,
    string Phone,
    bool Available,
    string StoreName,
    string? LogoUrl = null
);
