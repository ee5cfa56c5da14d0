// Stand-in for the backend API, written for RalriVan: everything it keeps, in memory.
namespace DegustApi.Store;

/// <summary>
/// One tenant's data, lost when the process ends. Every read and change goes through
/// <see cref="Read{T}"/> or <see cref="Write"/>, one at a time, so a response is built from one
/// consistent state. Each resource adds its list here.
/// </summary>
public sealed class DataStore
{
    private readonly Lock _gate = new();

    public CompanyRecord Company { get; set; } = new();
    public List<UserRecord> Users { get; } = [];
    public List<SessionRecord> Sessions { get; } = [];

    public T Read<T>(Func<DataStore, T> read)
    {
        lock (_gate)
            return read(this);
    }

    public void Write(Action<DataStore> write)
    {
        lock (_gate)
            write(this);
    }

    public T Write<T>(Func<DataStore, T> write)
    {
        lock (_gate)
            return write(this);
    }

    public UserRecord? FindUser(Guid id) => Users.FirstOrDefault(u => u.Id == id);

    public UserRecord? FindUser(string userName) =>
        Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
}
