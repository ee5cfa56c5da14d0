/*
 * Turns each order-flow rule violation into a UserFriendlyException that carries an ErrorCode and
 * Portuguese text, so a caller stops with a single call. Every helper here throws and none
 * returns. The UserFriendlyException return type only lets a call sit where an expression is
 * required, such as after ?? or in a switch arm. Most helpers pass the same fixed sentence as both
 * text arguments, while those taking parameters first build that sentence from the caller's
 * values.
 */
using System.Diagnostics.CodeAnalysis;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Rules;

namespace RalriVan.Shared.Exceptions;

/// <summary>
/// ExcludeFromCodeCoverage keeps these one-line throw helpers out of coverage reports.
/// </summary>
[ExcludeFromCodeCoverage]
public static class OrderException
{
    /// <summary>
    /// [DoesNotReturn] tells nullable flow analysis that a call ends the path, so code after a null
    /// check that calls a helper sees the value as non-null.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Pedido não encontrado.", "Pedido não encontrado.");
    
    /// <summary>
    /// The text reports that the store's menu address is not configured, and it is raised as
    /// BadRequest rather than NotFound.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowTrackingLinkUnavailable()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O endereço do cardápio da loja não está configurado.", "O endereço do cardápio da loja não está configurado.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderNoProducts()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O pedido deve conter pelo menos um item.", "O pedido deve conter pelo menos um item.");
    
    /// <summary>
    /// Same text and NotFound code as ProductException.ThrowProductNotFound, so choosing between
    /// them only changes which class the call site names.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderProductNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Produto não encontrado.", "Produto não encontrado.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderInvalidQuantity()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Quantidade deve ser maior que zero.", "Quantidade deve ser maior que zero.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderCartNotFound()
        => throw new UserFriendlyException(ErrorCode.NotFound, "Carrinho não encontrado.", "Carrinho não encontrado.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderCartEmpty()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O carrinho está vazio.", "O carrinho está vazio.");

    /// <summary>
    /// Conflict rather than BadRequest marks a cart that has already been turned into an order.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderCartAlreadyConverted()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Este carrinho já foi convertido em pedido.", "Este carrinho já foi convertido em pedido.");
    
    /// <summary>
    /// All three table helpers here use ErrorCode.TableUnavailable, even for a missing table, while
    /// TableException.ThrowTableNotFound uses NotFound for the same text.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderTableNotFound()
        => throw new UserFriendlyException(ErrorCode.TableUnavailable, "Mesa não encontrada.", "Mesa não encontrada.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderTableInactive()
        => throw new UserFriendlyException(ErrorCode.TableUnavailable, "Esta mesa está inativa. Não é possível fazer pedidos.", "Esta mesa está inativa. Não é possível fazer pedidos.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowOrderTableUnavailable()
        => throw new UserFriendlyException(ErrorCode.TableUnavailable, "Esta mesa não está disponível no momento.", "Esta mesa não está disponível no momento.");
    
    /// <summary>
    /// Cancelled and finalized orders get separate texts under the same BadRequest code.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotModifyCancelledOrder()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Não é possível modificar um pedido cancelado.", "Não é possível modificar um pedido cancelado.");
    
    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotModifyFinalizedOrder()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Não é possível modificar um pedido finalizado.", "Não é possível modificar um pedido finalizado.");

    /// <summary>
    /// The iFood text rules out any item change and points to cancelling, the 99Food one below
    /// allows only removing items, and the pizza one asks to remove and relaunch the pizza to
    /// change flavour, size or crust.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotEditIFoodItems()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O iFood não permite alterar os itens do pedido. Para mudar, cancele o pedido.", "O iFood não permite alterar os itens do pedido. Para mudar, cancele o pedido.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotReplaceFood99Items()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "A 99Food só permite tirar itens do pedido; incluir ou trocar itens não é possível.", "A 99Food só permite tirar itens do pedido; incluir ou trocar itens não é possível.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowCannotEditPizzaOptions()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Para trocar sabor, tamanho ou borda, tire a pizza e lance de novo.", "Para trocar sabor, tamanho ou borda, tire a pizza e lance de novo.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowDeliveryDisabled()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "As entregas estão desativadas no momento.", "As entregas estão desativadas no momento.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowStoreClosed()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O estabelecimento está fechado no momento.", "O estabelecimento está fechado no momento.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowStoreClosedToday()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "O estabelecimento não funciona neste dia da semana.", "O estabelecimento não funciona neste dia da semana.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowKitchenItemsPending()
        => throw new UserFriendlyException(ErrorCode.BadRequest, "Há itens em preparo na cozinha. Marque-os como prontos antes de avançar este pedido.", "Há itens em preparo na cozinha. Marque-os como prontos antes de avançar este pedido.");

    /// <summary>
    /// Both statuses are rendered through OrderStatusNames.Of, and the whole interpolation is
    /// evaluated twice, once for each text argument, with identical results.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowInvalidStatusTransition(OrderStatus from, OrderStatus to)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Não é possível mudar o pedido de {OrderStatusNames.Of(from)} para {OrderStatusNames.Of(to)}.", $"Não é possível mudar o pedido de {OrderStatusNames.Of(from)} para {OrderStatusNames.Of(to)}.");

    /// <summary>
    /// products is inserted verbatim after the colon, so the caller must pass an already joined
    /// list; an empty string leaves nothing between the colon and the final period.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowPausedToday(string products)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Esgotado hoje: {products}.", $"Esgotado hoje: {products}.");

    [DoesNotReturn]
    public static UserFriendlyException ThrowOutsideSaleHours(string products)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Fora do horário de venda: {products}.", $"Fora do horário de venda: {products}.");

    /// <summary>
    /// channel goes before the colon and products after it, both inserted as given.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowNotSoldInChannel(string channel, string products)
        => throw new UserFriendlyException(ErrorCode.BadRequest, $"Não disponível para {channel}: {products}.", $"Não disponível para {channel}: {products}.");

    /// <summary>
    /// The caller's message is used unchanged for both texts, so its wording reaches the user as
    /// is.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowIFoodActionFailed(string message)
        => throw new UserFriendlyException(ErrorCode.BadRequest, message, message);

    /// <summary>
    /// Same pass-through as ThrowIFoodActionFailed, under the 99Food name.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowFood99ActionFailed(string message)
        => throw new UserFriendlyException(ErrorCode.BadRequest, message, message);

    [DoesNotReturn]
    public static UserFriendlyException ThrowBelowMinimumOrder(decimal minimum)
    {
        // {0:N2} under BrazilCulture.Value always prints two fraction digits with that culture's
        // group and decimal separators, so 1500 appears with a thousands separator and two zeros
        // after the decimal mark.
        var message = string.Format(BrazilCulture.Value, "O valor mínimo do pedido para entrega é R$ {0:N2}.", minimum);
        // Unlike the expression-bodied helpers, this one builds the text once into a local and
        // passes it as both arguments.
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    [DoesNotReturn]
    public static UserFriendlyException ThrowOutsideBusinessHours(string todayHours)
    {
        // todayHours is inserted as given after the colon, so its format is whatever the caller
        // passes.
        var message = $"Fora do horário de funcionamento. Hoje atendemos: {todayHours}.";
        throw new UserFriendlyException(ErrorCode.BadRequest, message, message);
    }

    /// <summary>
    /// Conflict signals a per-phone limit on recent orders; the count and time window are decided
    /// by the caller, not here.
    /// </summary>
    [DoesNotReturn]
    public static UserFriendlyException ThrowTooManyRecentOrders()
        => throw new UserFriendlyException(ErrorCode.Conflict, "Este telefone já fez vários pedidos agora há pouco. Aguarde alguns minutos ou fale com a loja.", "Este telefone já fez vários pedidos agora há pouco. Aguarde alguns minutos ou fale com a loja.");
}
