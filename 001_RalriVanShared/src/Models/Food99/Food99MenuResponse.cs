using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

// Resultado da ultima sincronizacao de cardapio do tenant na 99.
// Failures traz o detalhe de por que a 99 rejeitou. AutoSync reflete a config do tenant.
// CanImport indica se o cardapio da 99 pode ser importado (habilita o botao "Importar cardapio da 99").
public record Food99MenuResponse(
    DateTimeOffset?        SentAt,
    Food99MenuTaskStatus?  Status,
    string?                Message,
    List<string>           Failures,
    bool                   AutoSync,
    bool                   CanImport         = false,
    DateTimeOffset?        NextSendAt        = null
);
