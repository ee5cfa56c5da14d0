/*
 * Top-level store record combining operation statuses, pauses and weekly shifts; Details defaults
 * to null.
 */
namespace RalriVan.Shared.Models.IFood;

public record IFoodStoreResponse(
    string Name,
    string CorporateName,
    string Address,
    List<IFoodOperationStatusResponse> Operations,
    List<IFoodPauseResponse> Pauses,
    List<IFoodShiftResponse> OpeningHours,
    IFoodMerchantDetails? Details = null
);
