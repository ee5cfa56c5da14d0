// Stand-in for Syncfusion Blazor, written for RalriVan (not the vendor's code): the data side of
// the grid. A custom DataAdaptor is handed Skip/Take and the Query's params, and answers a
// DataResult (rows + total) or a bare list.
using System.Collections;
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Data;

// Nullable-oblivious, like the library it stands in for: the app overrides ReadAsync with both
// "string? key = null" and "string key = null!", and passes Params on as IDictionary<string, object?>.
#nullable disable
public abstract class DataAdaptor
{
    public abstract Task<object> ReadAsync(DataManagerRequest dataManagerRequest, string key = null);
}

public class DataManagerRequest
{
    public int Skip { get; set; }
    public int Take { get; set; }
    public bool RequiresCounts { get; set; }
    public IDictionary<string, object> Params { get; set; }
}

public class DataResult
{
    public IEnumerable Result { get; set; }
    public int Count { get; set; }
}

public class Query
{
    internal Dictionary<string, object> Params { get; } = new();

    /// <summary>Keeps the value as it is (string, bool, int, Guid, DateTimeOffset…) and returns this query.</summary>
    public Query AddParams(string key, object value)
    {
        Params[key] = value;
        return this;
    }
}
#nullable restore

/// <summary>Tells the surrounding SfGrid which DataAdaptor to read from; renders nothing.</summary>
public class SfDataManager : ComponentBase
{
    [Parameter] public Type? AdaptorInstance { get; set; }
    [Parameter] public Adaptors Adaptor { get; set; }
    [CascadingParameter] internal IParent? Parent { get; set; }

    protected override void OnParametersSet() => Parent?.Register(this);
}
