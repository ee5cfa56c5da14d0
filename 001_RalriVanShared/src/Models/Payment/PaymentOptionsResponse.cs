using RalriVan.Shared.Enums;

namespace RalriVan.Shared.Models.Payment;

/// <summary>
/// Payment choices offered for one order, split between methods paid online now and those paid when
/// the order is delivered.
/// </summary>
public class PaymentOptionsResponse
{
    /// <summary>
    /// Both lists start empty, so an option the shop does not offer is simply absent rather than
    /// null.
    /// </summary>
    public List<PaymentMethod> Online { get; set; } = new();
    /// <summary>
    /// A method may be offered here and not in Online, so the two lists are read separately.
    /// </summary>
    public List<PaymentMethod> OnDelivery { get; set; } = new();

    /// <summary>
    /// ID do gateway online de cartão que o backend determinou para este pedido:
    /// - "mercadopago" quando há conta MP conectada + taxas configuradas.
    /// - "manual" no modo solo/teste.
    /// </summary>
    public string CardGateway { get; set; }

    /// <summary>
    /// Public Key do MP retornada pelo backend — usada pelo MercadoPago.js no
    /// frontend para tokenizar o cartão. Null quando o gateway não é mercadopago.
    /// </summary>
    public string? CardPublicKey { get; set; }

    /// <summary>
    /// true quando CardGateway == "mercadopago". O frontend usa isso para pular o
    /// card-form inline e mandar o cliente direto pro checkout hospedado no MP.
    /// </summary>
    public bool CardOnGatewayPage { get; set; }

    /// <summary>
    /// Máximo de parcelas permitido no cartão online (1 a 12). 1 = à vista apenas.
    /// </summary>
    public int CardMaxInstallments { get; set; } = 1;

    /// <summary>
    /// Gateways de link de pagamento configurados pelo estabelecimento (ex.: OpenNode,
    /// BTCPay, Alby). O comprador escolhe um desses pra redirecionar a um checkout
    /// externo onde paga em cripto. Cada gateway só aparece se a loja configurou o
    /// login E a senha dele no painel admin.
    /// </summary>
    public List<OnlineLinkGateway> LinkGateways { get; set; } = new();

    /// <summary>
    /// true quando o gateway de PIX exige um CPF/CNPJ válido ANTES de gerar o QR,
    /// pra que o pagador apareça como pessoa física no BCB (sem o aviso de "pessoa
    /// jurídica em nome de outro" na tela de comprovante). Hoje só a InfinityPay
    /// trabalha com esse contrato; os outros gateways geram o código-cópia-cola sem
    /// o CPF pré-populado e quem acaba armazenando o CPF real é o Asaas (via
    /// customer_create_cpf_cnpj_params no backend).
    /// </summary>
    public bool PixKeyUpfront { get; set; }
}
