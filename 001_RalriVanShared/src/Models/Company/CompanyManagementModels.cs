using System;
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Company;

/// <summary>
/// Request and response are kept as separate records with the same fields, so either can change
/// without breaking the other's contract.
/// </summary>
public record OpeningShiftRequest(
    DayOfWeek Day,
    TimeSpan Start,
    TimeSpan End);

public record OpeningShiftResponse(
    DayOfWeek Day,
    TimeSpan Start,
    TimeSpan End);

/// <summary>
/// Pedido de ativação ou bloqueio de uma loja.
/// </summary>
public record SetCompanyActiveRequest(
    bool Active,
    CompanyBlockReason? Reason = null);

public record ThermalImageResponse(
    int Width,
    int Height,
    string Data);

/// <summary>
/// DataType(Time) only labels the field for formatting and binding and does not reject any value. A
/// null CashAutoCloseTime passes binding as a valid value.
/// </summary>
public record UpdateCashAutoCloseRequest(
    [property: DataType(DataType.Time)] TimeOnly? CashAutoCloseTime);

public record UpdateCashAutoOpenRequest(bool CashAutoOpen);

public record UpdateCompanyAutoAcceptRequest(bool AutoAcceptOrders);

/// <summary>
/// This carries only the flag, with no reason or reopening time.
/// </summary>
public record UpdateCompanyClosedRequest(bool Closed);

/// <summary>
/// Pedido para alterar a cor principal da loja.
/// </summary>
public record UpdateCompanyColorRequest(string? PrimaryColor);

/// <summary>
/// Enquadramento (focus & zoom) da cover photo.
/// X/Y ∈ [0,1] (centro = 0.5 nos dois eixos); Zoom ∈ [1,3].
/// </summary>
public record UpdateCompanyCoverFocusRequest(
    [property: Range(typeof(decimal), "0", "1")] decimal FocusX,
    [property: Range(typeof(decimal), "0", "1")] decimal FocusY,
    [property: Range(typeof(decimal), "1", "3")] decimal Zoom);
