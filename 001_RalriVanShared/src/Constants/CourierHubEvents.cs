/*
 * nameof makes the value "AssignmentChanged"; renaming the constant changes it.
 */
namespace RalriVan.Shared.Constants;

public static class CourierHubEvents
{
    public const string AssignmentChanged = nameof(AssignmentChanged);
}
