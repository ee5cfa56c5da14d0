using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

// Estado da loja na 99: nome/endereco (loja), estado (aberta/fechada) e, se indisponivel, o motivo.
// `Available` = loja pronta pra receber pedidos. `Busy` indica loja ocupada e
// `BusyMinutes`/`BusyDelayMinutes`/`PreparationMinutes` carregam o atraso.
// ConfirmMethod mostra o canal de confirmacao de pedidos da loja.
public record Food99StoreResponse(
    string            Name,
    string            Address,
    Food99StoreState  State,
    bool              Available,
    string?           UnavailableReason,
    DateTimeOffset?   UnavailableUntil,
    bool              Busy,
    int?              BusyMinutes,
    int?              BusyDelayMinutes,
    int?              PreparationMinutes,
    Food99ConfirmMethod ConfirmMethod = Food99ConfirmMethod.ApiOnly
);
