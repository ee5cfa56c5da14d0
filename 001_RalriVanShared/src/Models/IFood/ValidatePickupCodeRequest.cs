/*
 * Carries a code that must be exactly four digits: "12a4" passes the length check but fails the
 * regular expression.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.IFood;

public record ValidatePickupCodeRequest(
    [Required(ErrorMessage = "Código de entrega é obrigatório.")]
    [StringLength(4, MinimumLength = 4, ErrorMessage = "O código deve ter 4 dígitos.")]
    [RegularExpression("^[0-9]{4}$", ErrorMessage = "O código deve conter apenas números.")]
    string Code);
