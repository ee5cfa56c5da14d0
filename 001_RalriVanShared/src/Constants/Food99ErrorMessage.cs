/*
 * User-facing Portuguese texts for the 99Food integration, covering connection failures,
 * cancellation and refund replies, store status, pause and busy settings, partial item removal,
 * price margin rules, and menu export and import checks. Every entry but the last is a const
 * string, one carries two format slots, and several end in a colon so a list of names can follow.
 */
namespace RalriVan.Shared.Constants;

public static class Food99ErrorMessage
{
    public const string NotAvailableMessage = "A integração com a 99Food não está disponível para esta loja.";
    public const string UnavailableMessage = "Não foi possível falar com o servidor da integração 99Food agora. Tente de novo.";
    public const string CancellationReasonRequiredMessage = "Escolha o motivo do cancelamento na 99Food.";
    public const string CancellationReasonUnavailableMessage = "Este motivo de cancelamento não vale para este pedido da 99Food.";
    public const string CancellationDetailRequiredMessage = "Descreva o motivo do cancelamento na 99Food.";
    public const string AnswerExpiredMessage = "O prazo para responder este pedido do cliente na 99Food terminou.";
    public const string NoCancellationRequestMessage = "Este pedido não tem pedido de cancelamento aguardando resposta.";
    public const string OrderNotFoundMessage = "Pedido da 99Food não encontrado.";
    /// <summary>
    /// Unlike most entries, this one tells the user that the Manager will retry, rather than asking
    /// the user to act.
    /// </summary>
    public const string InboundNotProcessedMessage = "O evento da 99Food não foi processado agora; o Manager vai tentar de novo.";
    public const string InvalidGatewayKeyMessage = "Chave do Manager inválida.";
    public const string NoRefundRequestMessage = "Este pedido não tem pedido de reembolso aguardando resposta.";
    public const string RefundReasonRequiredMessage = "Escolha o motivo para recusar o reembolso.";
    public const string CashNotApplicableMessage = "Confirmar dinheiro só vale para pedido em dinheiro com entregador da 99Food.";
    public const string CourierCashNeedsOpenRegisterMessage = "Abra o caixa para receber o dinheiro do entregador.";
    public const string EmptyOpeningHoursMessage = "Cadastre os horários de funcionamento da loja antes de enviar à 99Food.";
    public const string InvalidStoreActionMessage = "Escolha o que fazer com a loja.";
    public const string PauseDetailsRequiredMessage = "Para pausar, escolha o tempo e o motivo.";
    public const string InvalidConfirmMethodMessage = "Escolha como os pedidos da 99Food serão aceitos.";
    /// <summary>
    /// The busy-mode bounds in this text, 1 to 180 minutes plus 1 to 30 extra preparation minutes,
    /// are only wording, so keep them equal to whatever check raises this message.
    /// </summary>
    public const string InvalidBusyMessage = "No modo ocupado, informe de 1 a 180 minutos e de 1 a 30 minutos a mais de preparo.";
    /// <summary>
    /// The text states a limit of one call per minute for this action on the 99Food side.
    /// </summary>
    public const string RateLimitedMessage = "A 99Food só aceita esta ação 1 vez por minuto. Aguarde um pouco e tente de novo.";
    public const string CannotGoOnlineMessage = "A 99Food não deixou a loja abrir agora. Confira o app da loja na 99Food.";
    public const string WrongStoreStatusMessage = "Essa ação não vale para o status atual da loja na 99Food.";
    public const string InvalidHoursMessage = "A 99Food recusou os horários de funcionamento.";
    public const string OpenOutsideHoursMessage = "A 99Food só deixa abrir a loja dentro do horário de funcionamento cadastrado.";
    public const string RejectedMessage = "A 99Food recusou a operação. Tente de novo.";
    public const string PartialCancelInvalidLineMessage = "Item ou quantidade inválida para remover do pedido.";
    public const string PartialCancelAllMessage = "Para remover todos os itens, cancele o pedido.";
    public const string PartialCancelStatusMessage = "Só dá para remover itens de pedido em andamento.";
    public const string PartialCancelOnceMessage = "A 99Food só permite remover itens uma vez por pedido.";
    public const string PartialCancelOptionMessage = "A 99Food não permite remover só uma opção. Remova o item inteiro.";
    public const string InvalidMarginMessage = "A margem da 99Food deve ficar entre 0% e 200%.";
    public const string PriceRuleProductNotFoundMessage = "Produto da exceção de preço não encontrado.";
    public const string PriceRuleCategoryNotFoundMessage = "Categoria da exceção de preço não encontrada.";
    public const string InvalidRoundingMessage = "Arredondamento inválido.";
    public const string InvalidPriceRuleMessage = "Cada exceção de preço precisa ser de um produto ou de uma categoria.";
    public const string DuplicatePriceRuleMessage = "O mesmo produto ou categoria aparece em mais de uma exceção de preço.";
    /// <summary>
    /// The menu limits quoted across these texts are 20 categories with products, 400 sellable
    /// products (add-ons excluded), at least 5 such products, 4000 items, 1000 per category, 500
    /// option groups, a 100-character store name, 180-character product names and 3 sale-hour
    /// ranges per day. Changing a limit means changing its text too.
    /// </summary>
    public const string TooManyCategoriesMessage = "A 99Food aceita até 20 categorias com produtos. Desative ou junte categorias antes de enviar.";
    public const string TooManyProductsMessage = "A 99Food aceita até 400 produtos à venda no cardápio (complementos não contam). Desative produtos para a 99Food antes de enviar.";
    /// <summary>
    /// This is a two-slot composite format: string.Format(WithFood99ReplyMessage, "Erro", "loja
    /// fechada") gives "Erro: loja fechada".
    /// </summary>
    public const string WithFood99ReplyMessage = "{0}: {1}";
    public const string TooManyItemsMessage = "O cardápio passa dos limites da 99Food: até 4000 itens entre produtos e opções, 1000 por categoria e 500 grupos de opções.";
    public const string MenuNameTooLongMessage = "O nome da loja passa de 100 caracteres, o limite da 99Food. Encurte o nome fantasia antes de enviar.";
    /// <summary>
    /// It ends with a colon, so it reads as a lead-in to a list of product names;
    /// TooManySaleHoursMessage and NamesTooLongMessage end the same way.
    /// </summary>
    public const string ProductNamesTooLongMessage = "Estes produtos passam de 180 caracteres no nome, o limite da 99Food. Encurte antes de enviar:";
    public const string TooManySaleHoursMessage = "Estes produtos têm mais de 3 faixas de horário de venda num mesmo dia, o limite da 99Food:";
    public const string EmptyMenuMessage = "Não há produtos ativos para enviar à 99Food.";
    public const string TooFewItemsMessage = "A 99Food exige pelo menos 5 produtos à venda no cardápio (complementos não contam). Ative mais produtos para a 99Food antes de enviar.";
    /// <summary>
    /// The wording matches IFoodErrorMessage.CatalogNotEmptyMessage, but the two are separate
    /// constants, so editing one leaves the other unchanged.
    /// </summary>
    public const string CatalogNotEmptyMessage = "A importação só funciona com o PDV sem produtos e sem categorias cadastrados.";
    public const string NothingToImportMessage = "A loja não tem cardápio na 99Food para importar.";
    public const string NamesTooLongMessage = "Alguns nomes do cardápio da 99Food passam do tamanho aceito pelo PDV. Encurte na 99Food e importe de novo:";
    public const string MenuNotSentMessage = "O cardápio não foi enviado à 99Food.";
    /// <summary>
    /// The 4-digit length named here is only text, and no check for it lives in this class.
    /// </summary>
    public const string DeliveryCodeInvalidMessage = "Código de entrega inválido. Peça o código de 4 dígitos ao cliente.";
    public const string DeliveryCodeRejectedMessage = "Código de entrega incorreto. Peça ao cliente o código que aparece no app da 99Food.";
    /// <summary>
    /// The text tells the user that in this store the 99Food courier does not advance the cash, so
    /// no confirmation is needed.
    /// </summary>
    public const string CashNotAdvancedMessage = "Nesta loja o entregador da 99Food não adianta o dinheiro à loja; não é preciso confirmar.";
    /// <summary>
    /// It is declared static readonly rather than const, so it is read at run time and cannot
    /// appear in attributes or constant patterns. A changed value reaches callers without
    /// recompiling them.
    /// </summary>
    public static readonly string TooManyPriceRulesMessage = "Limite de 500 exceções de preço.";
}
