/*
 * Request and response records for user listing: the filter defaults to page 1 of 10 with no
 * active, name or date limits, and the response carries one user's profile and role names.
 */
using System;
using System.Collections.Generic;

namespace RalriVan.Shared.Models.User;

public record ApplicationUserFilterRequest(
    int PageIndex = 1,
    int PageSize = 10,
    bool? Active = null,
    string? Name = null,
    DateTimeOffset? CreatedFrom = null,
    DateTimeOffset? CreatedTo = null);

public record ApplicationUserResponse(
    string FullName,
    string UserName,
    bool? Active,
    string? TaxId,
    string? Address,
    DateTimeOffset? CreatedAt,
    List<string> UserRoles);
