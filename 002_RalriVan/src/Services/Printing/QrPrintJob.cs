namespace RalriVan.Services.Printing;

/// <summary>Impressão de um QR de pagamento: título grande, o código e uma descrição curta.</summary>
public sealed record QrPrintJob(string Title, string Content, string? Caption = null, bool WithLogo = false);
