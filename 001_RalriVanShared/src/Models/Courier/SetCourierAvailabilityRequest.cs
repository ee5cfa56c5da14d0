/*
 * Carries a single flag that sets whether a courier is available.
 */
using System.ComponentModel.DataAnnotations;

namespace RalriVan.Shared.Models.Courier;

public record SetCourierAvailabilityRequest(
    [Required] bool Available
);
