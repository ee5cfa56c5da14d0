// Stand-in for the backend API, written for RalriVan: a table of the dining room.
using System.Buffers.Text;
using System.Security.Cryptography;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Table;

namespace DegustApi.Store;

/// <summary>
/// Status is Occupied while an order holds the table (the order endpoints set and free it), or
/// what the tables page set by hand. QrToken is the random part of the table's menu link
/// ({base}/mesa/{qrToken}); a new one makes the printed QR codes stop working.
/// </summary>
public sealed class TableRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public int Number { get; set; }
    public TableStatus Status { get; set; }
    public bool Active { get; set; } = true;
    public string QrToken { get; set; } = NewQrToken();
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; set; }

    public TableResponse ToResponse() => new(Id, Number, Status, Active, QrToken, CreatedAt, UpdatedAt);

    public static string NewQrToken() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(12));
}
