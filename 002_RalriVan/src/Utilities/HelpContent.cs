namespace RalriVan.Utilities;

/// <summary>
/// A help topic: its steps, the screen it belongs to and an optional video.
/// </summary>
public sealed record HelpTopic(
    string Id,
    string Title,
    string Route,
    IReadOnlyList<HelpStep> Steps,
    string? VideoUrl = null);

/// <summary>
/// Steps stay in list order; the record holds no numbering of its own.
/// </summary>
public sealed record HelpStep(string Title, string Text);
