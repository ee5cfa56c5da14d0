/*
 * Carries a courier's edited profile, active flag, optional new password and pay terms.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Courier;

/// <summary>
/// A given Password must be 6 to 64 characters; pay defaults to FixedPerDelivery with amount 0.
/// </summary>
public record UpdateCourierRequest(
    [Required][MaxLength(80)] string Name,
    [Phone][MaxLength(30)] string? Phone,
    [MaxLength(20)] string? Vehicle,
    [MaxLength(20)] string? Plate,
    [Required] bool Active,
    [MaxLength(64)][MinLength(6)] string? Password = null,
    CourierPayMode PayMode = CourierPayMode.FixedPerDelivery,
    decimal PayAmount = 0m
);
