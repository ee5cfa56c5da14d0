using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Food99;

// Atualiza configuracoes da integracao 99 do tenant.
// `ConfirmMethod` alterna o canal de confirmacao do pedido.
public record Food99SettingsRequest(
    Food99ConfirmMethod? ConfirmMethod
);
