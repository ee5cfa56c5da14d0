/*
 * User-facing Portuguese texts for the iFood integration, covering catalog import and export,
 * pricing exceptions, store pauses and hours, order status, cancellation, pickup and delivery
 * codes, disputes, tracking and per-channel pauses. Many texts report that a change was saved in
 * the PDV but did not reach iFood, with a {0} slot for the detail. All entries are const strings
 * except the last two, and format slots need string.Format or similar before display.
 */
namespace RalriVan.Shared.Constants;

public static class IFoodErrorMessage
{
    public const string NotAvailableMessage = "A integração com o iFood não está disponível para esta loja.";
    /// <summary>
    /// This text is identical to Food99ErrorMessage.CatalogNotEmptyMessage, and the entries from
    /// InvalidRoundingMessage to PriceRuleCategoryNotFoundMessage repeat the 99Food wording too.
    /// They are separate constants, so edits do not carry over.
    /// </summary>
    public const string CatalogNotEmptyMessage = "A importação só funciona com o PDV sem produtos e sem categorias cadastrados.";
    public const string NothingToImportMessage = "A loja não tem cardápio no iFood para importar.";
    /// <summary>
    /// It ends with a colon, so the names that are too long read as a list after it.
    /// </summary>
    public const string NamesTooLongMessage = "Alguns nomes do cardápio do iFood passam do tamanho aceito pelo PDV. Encurte no iFood e importe de novo:";
    public const string CatalogNotReadMessage = "Não foi possível ler o cardápio do iFood agora. Tente de novo em instantes.";
    public const string UnavailableMessage = "Não foi possível falar com o servidor da integração iFood agora. Tente de novo.";
    public const string InvalidMarginMessage = "A margem do iFood deve ficar entre 0% e 200%.";
    public const string InvalidRoundingMessage = "Arredondamento inválido.";
    public const string InvalidPriceRuleMessage = "Cada exceção de preço precisa ser de um produto ou de uma categoria.";
    public const string DuplicatePriceRuleMessage = "O mesmo produto ou categoria aparece em mais de uma exceção de preço.";
    public const string PriceRuleProductNotFoundMessage = "Produto da exceção de preço não encontrado.";
    public const string PriceRuleCategoryNotFoundMessage = "Categoria da exceção de preço não encontrada.";
    public const string StoreNotLinkedMessage = "Vincule a loja do iFood antes de usar esta opção.";
    public const string NoAccessMessage = "O iFood não liberou o acesso a esta loja. Confira a permissão no Portal do Parceiro.";
    public const string PauseOverlapMessage = "Já existe uma pausa no iFood nesse período.";
    public const string PauseTooRecentMessage = "Uma pausa acabou de ser criada. Aguarde um pouco e tente de novo.";
    public const string PauseNotRemovableMessage = "Esta pausa não pode ser removida pelo sistema.";
    public const string PauseNotFoundMessage = "Pausa não encontrada no iFood.";
    /// <summary>
    /// The 1-minute to 7-day duration and the 255-character description limit exist here only as
    /// wording.
    /// </summary>
    public const string InvalidPauseDurationMessage = "A pausa deve durar de 1 minuto a 7 dias.";
    public const string InvalidPauseDescriptionMessage = "O motivo da pausa deve ter no máximo 255 caracteres.";
    public const string InvalidPauseReasonMessage = "Motivo da pausa inválido.";
    /// <summary>
    /// OpeningHoursLockedMessage says iFood locked hour changes for this store, which differs from
    /// InvalidOpeningHoursMessage, where iFood rejected the hours that were sent.
    /// </summary>
    public const string OpeningHoursLockedMessage = "O iFood bloqueou a alteração de horários desta loja.";
    public const string InvalidOpeningHoursMessage = "O iFood recusou os horários enviados.";
    public const string EmptyOpeningHoursMessage = "O iFood exige ao menos um turno de funcionamento.";
    public const string RejectedMessage = "O iFood recusou a operação.";
    /// <summary>
    /// The two edge texts differ: this one says iFood calls are paused because of a firewall block,
    /// while EdgeBlockedMessage says iFood itself blocked this server for a few minutes.
    /// </summary>
    public const string EdgePausedMessage = "Chamadas ao iFood pausadas pelo bloqueio do firewall.";
    public const string EdgeBlockedMessage = "O iFood bloqueou temporariamente as chamadas deste servidor. Tente de novo em alguns minutos.";
    public const string NoPickupCodeMessage = "Este pedido não tem código de coleta do iFood.";
    /// <summary>
    /// NotSentMessage and the similar saved-in-PDV texts take the reason in {0}; for example,
    /// string.Format(NotSentMessage, "timeout") gives "Salvo no PDV, mas não foi para o iFood:
    /// timeout".
    /// </summary>
    public const string NotSentMessage = "Salvo no PDV, mas não foi para o iFood: {0}";
    public const string NotRemovedMessage = "Produto excluído do PDV, mas continua no iFood: {0}";
    /// <summary>
    /// It has two slots, with {0} a count and {1} the detail, so 3 and "Pizza" give "Salvo no PDV,
    /// mas 3 produto(s) não foram atualizados no iFood: Pizza".
    /// </summary>
    public const string ProductsNotSentMessage = "Salvo no PDV, mas {0} produto(s) não foram atualizados no iFood: {1}";
    public const string PickupValidationFailedMessage = "Não foi possível validar o código de coleta no iFood agora. Tente de novo.";
    /// <summary>
    /// It joins a base text and iFood's reply with a colon and a space, so "Erro" and "x" give
    /// "Erro: x".
    /// </summary>
    public const string WithIFoodReplyMessage = "{0}: {1}";
    public const string StoreErrorAlertMessage = "Loja com problema no iFood: {0}";
    /// <summary>
    /// This alert says iFood shows the store closed while the PDV is open.
    /// </summary>
    public const string StoreClosedAlertMessage = "O iFood mostra a loja fechada, mas o PDV está aberto: {0}";
    public const string HoursNotSentMessage = "Horários salvos no PDV, mas não foram para o iFood: {0}";
    public const string ClosedNotSentMessage = "Loja aberta/fechada no PDV, mas o iFood não foi atualizado: {0}";
    public const string GroupsNotSentMessage = "Grupos e opções salvos no PDV, mas o iFood não foi atualizado: {0}";
    public const string LiveSyncNotSentMessage = "Preço ou disponibilidade não foram atualizados no iFood: {0}";
    /// <summary>
    /// Unlike the saved-but-not-sent texts, this one tells the user the order was not changed at
    /// all.
    /// </summary>
    public const string StatusNotSentMessage = "O iFood não recebeu a alteração. O pedido não foi alterado, tente novamente.";
    public const string CancellationReasonRequiredMessage = "Escolha o motivo do cancelamento do iFood.";
    public const string CancellationReasonUnavailableMessage = "Esse motivo não está mais disponível no iFood. Escolha outro.";
    public const string NoCancellationReasonsMessage = "O iFood não liberou o cancelamento deste pedido agora.";
    /// <summary>
    /// The text tells the user to wait until a courier is assigned before validating the code.
    /// </summary>
    public const string PickupNotReadyMessage = "O iFood ainda não liberou a validação do código. Aguarde o entregador ser designado.";
    public const string NotIFoodOrderMessage = "Este pedido não é do iFood.";
    public const string InvalidGatewayKeyMessage = "Chave de integração iFood inválida.";
    public const string InboundNotProcessedMessage = "Evento do iFood não processado agora; será reenviado.";
    public const string ConfirmFailedMessage = "Falha ao aceitar o pedido no iFood. Verifique a conexão e tente novamente.";
    public const string PickupCodeRequiredMessage = "Informe o código de coleta.";
    public const string InvalidPickupCodeMessage = "Código de coleta inválido.";
    /// <summary>
    /// It says the courier's pickup code must be validated before the order can move on.
    /// </summary>
    public const string PickupCodePendingMessage = "Valide o código de coleta do entregador iFood antes de avançar o pedido.";
    public const string DisputeNotFoundMessage = "Disputa do iFood não encontrada.";
    public const string DisputeAnsweredMessage = "Esta disputa do iFood já foi respondida.";
    public const string DisputeReasonRequiredMessage = "Escolha o motivo para aceitar a disputa.";
    public const string DisputeReasonUnavailableMessage = "Esse motivo não é aceito nesta disputa.";
    public const string DisputeAlternativeUnavailableMessage = "Essa contraproposta não é permitida nesta disputa.";
    public const string DisputeAmountAboveMaxMessage = "O valor passa do máximo permitido nesta disputa.";
    public const string DisputeTimeUnavailableMessage = "Escolha um tempo e um motivo permitidos nesta disputa.";
    public const string DisputeRejectReasonUnavailableMessage = "Escolha um motivo válido para recusar a disputa.";
    public const string DisputeEvidenceNotFoundMessage = "Evidência da disputa não encontrada.";
    public const string DisputeEvidenceTooLargeMessage = "A evidência enviada pelo cliente é grande demais para abrir aqui.";
    public const string DisputeEvidenceFailedMessage = "Não foi possível baixar a evidência no iFood agora. Tente de novo.";
    /// <summary>
    /// Tracking is described as available only when an iFood courier is assigned.
    /// </summary>
    public const string TrackingUnavailableMessage = "Rastreio disponível só com entregador iFood designado.";
    public const string TrackingFailedMessage = "Não foi possível consultar o rastreio no iFood agora. Tente de novo.";
    public const string DeliveryCodeInvalidMessage = "Código inválido. Confira o código com o cliente.";
    public const string DeliveryCodeMismatchMessage = "Código não confere. Peça o código ao cliente novamente.";
    public const string DeliveryCodeNotEligibleMessage = "O iFood não aceita código de entrega para este pedido agora.";
    public const string DeliveryCodeFailedMessage = "Não foi possível validar o código no iFood agora. Tente de novo.";
    public const string CatalogRejectedMessage = "O iFood recusou os dados.";
    public const string CatalogUnavailableMessage = "O iFood não respondeu. Tente de novo.";
    /// <summary>
    /// The text says sending stopped after consecutive failures.
    /// </summary>
    public const string CatalogInterruptedMessage = "Envio interrompido após falhas seguidas.";
    /// <summary>
    /// It explains that items existing only on iFood were left unpaused because sending failed, and
    /// asks for another send to finish.
    /// </summary>
    public const string ForeignItemsKeptMessage = "Como houve falha no envio, os itens que existem só no iFood não foram pausados. Envie de novo para concluir.";
    public const string ForeignItemNotPausedMessage = "Não foi possível pausar este item que existe só no iFood.";
    /// <summary>
    /// CatalogCategoryFailure and CatalogRemainingProducts are short labels, not sentences, and the
    /// first takes the category in {0}.
    /// </summary>
    public const string CatalogCategoryFailure = "Categoria {0}";
    public const string CatalogRemainingProducts = "Demais produtos";
    public const string CatalogBadRequestMessage = "O iFood recusou os dados: campo obrigatório ou formato inválido.";
    public const string CatalogForbiddenMessage = "O iFood não liberou esta operação para a loja.";
    public const string CatalogNotFoundMessage = "Item, categoria ou loja não encontrado no iFood.";
    public const string CatalogConflictMessage = "O iFood recusou: código ou item já usado por outro item.";
    /// <summary>
    /// {0} takes the conflicting code.
    /// </summary>
    public const string CatalogItemConflictMessage = "O código {0} já está em uso por outro item no iFood.";
    public const string ReplacedProductNotRemovedMessage = "O produto antigo continua no iFood: {0}";
    public const string RetiredItemNotUpdatedMessage = "O item com o ID antigo não ficou indisponível no iFood: {0}";
    public const string CatalogTooLargeMessage = "O iFood recusou: envio grande demais.";
    public const string CatalogValidationMessage = "O iFood recusou: dados fora das regras do cardápio.";
    /// <summary>
    /// ImageTooLargeMessage and ImageInvalidMessage are lowercase fragments that fit the {1} of
    /// ImageNotSentMessage: with "Pizza" and ImageTooLargeMessage it reads "Foto de Pizza não foi
    /// para o iFood: foto acima de 5 MB".
    /// </summary>
    public const string ImageTooLargeMessage = "foto acima de 5 MB";
    public const string ImageInvalidMessage = "foto em formato não aceito (use JPG ou PNG)";
    public const string ImageNotSentMessage = "Foto de {0} não foi para o iFood: {1}";
    public const string CategoryNotSentMessage = "Categoria salva no PDV, mas não foi atualizada no iFood: {0}";
    /// <summary>
    /// {0} is a category count and {1} the detail, as in ProductsNotSentMessage.
    /// </summary>
    public const string CategoryOrderNotSentMessage = "Ordem salva no PDV, mas {0} categoria(s) não mudaram de posição no iFood: {1}";
    public const string CategoryNotRemovedMessage = "Categoria excluída do PDV, mas continua no iFood: {0}";
    /// <summary>
    /// Unlike CategoryNotRemovedMessage, this has no slot, and it states the category stays on
    /// iFood because it still has items there.
    /// </summary>
    public const string CategoryKeptWithItemsMessage = "Categoria excluída do PDV, mas continua no iFood porque ainda tem itens lá.";
    public const string OptionNotSentMessage = "Opção salva no PDV, mas não foi atualizada no iFood: {0}";
    public const string OptionNotRemovedMessage = "Opção excluída do PDV, mas continua no iFood: {0}";
    public const string GroupNotRemovedMessage = "Grupo excluído do PDV, mas continua no iFood: {0}";
    public const string GroupNotUnlinkedMessage = "Grupo retirado do produto no PDV, mas continua no iFood: {0}";
    /// <summary>
    /// Per this text, each per-channel pause names a product or an option plus at least one
    /// channel.
    /// </summary>
    public const string InvalidChannelPauseMessage = "Cada pausa por canal precisa ser de um produto ou de uma opção, com ao menos um canal.";
    public const string DuplicateChannelPauseMessage = "O mesmo produto ou opção aparece em mais de uma pausa por canal.";
    public const string ChannelPauseProductNotFoundMessage = "Produto da pausa por canal não encontrado.";
    public const string ChannelPauseOptionNotFoundMessage = "Opção da pausa por canal não encontrada.";
    /// <summary>
    /// Both limit texts are static readonly rather than const, so they are read at run time and
    /// cannot serve as constant patterns or attribute arguments.
    /// </summary>
    public static readonly string TooManyPriceRulesMessage = "Limite de 500 exceções de preço.";
    public static readonly string TooManyChannelPausesMessage = "Limite de 500 pausas por canal.";
}
