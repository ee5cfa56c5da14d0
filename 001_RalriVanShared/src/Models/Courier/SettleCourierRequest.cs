/*
 * Options for settling a courier; PaidFromCashRegister defaults to true when omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Courier;

public record SettleCourierRequest(
    bool PaidFromCashRegister = true
);
