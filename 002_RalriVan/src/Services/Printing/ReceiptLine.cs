namespace RalriVan.Services.Printing;

/// <summary>Uma linha do cupom já quebrada na largura da impressora, com o estilo dela.</summary>
public sealed record ReceiptLine(string Text, bool Bold, bool Large, bool Center);
