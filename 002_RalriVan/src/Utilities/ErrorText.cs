using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using RalriVan.Shared.Exceptions;

namespace RalriVan.Utilities;

/// <summary>Turns a failure into the line a cashier reads — never a stack trace
/// or an exception type name.</summary>
public static class ErrorText
{
    /// <summary>The fallback when the exception carries nothing actionable.</summary>
    public const string Generic = "Algo deu errado. Tente de novo.";

    /// <summary>The server answered with a body this screen can't use.</summary>
    public const string UnexpectedResponse = "O servidor respondeu de um jeito inesperado. Tente de novo.";

    /// <summary>The line for a failed printer operation.</summary>
    public const string Printer = "A impressora não respondeu. Verifique se está ligada, com papel e conectada.";

    /// <summary>The "no server" line — used alone where there is no retry to offer.</summary>
    public const string Offline = "Sem conexão com o servidor.";

    /// <summary>The line for a refused cancel.</summary>
    public const string CancelOrderFailed = "Não foi possível cancelar o pedido.";

    /// <summary>The line for a refused answer to a 99Food dispute.</summary>
    public const string DisputeAnswerFailed = "Não foi possível responder a disputa.";

    /// <summary>The degraded state of an unavailable tracking feed.</summary>
    public const string TrackingUnavailable = "Rastreio indisponível.";

    /// <summary>
    /// Arm order matters: a UserFriendlyException is checked first so its message wins over the
    /// generic mapping.
    /// </summary>
    public static string Of(Exception ex) => ex switch
    {
        // Service messages are already written for a cashier.
        UserFriendlyException e => e.UserFriendlyMessage,
        TaskCanceledException or TimeoutException => "O servidor demorou para responder. Tente de novo.",
        HttpRequestException or SocketException or IOException =>
            "Sem conexão com o servidor. Tente de novo.",
        JsonException => UnexpectedResponse,
        _ => Generic
    };

    /// <summary>Of()'s printer twin: an operation the hardware refused.</summary>
    public static string OfPrinter(Exception ex) => ex is UserFriendlyException e ? e.UserFriendlyMessage : Printer;

    /// <summary>
    /// The exact codes are listed before "&gt;= 500", so 502–504 get the "unavailable" line and
    /// other 5xx codes get the generic server line. Anything else unlisted, including 2xx, falls to
    /// Generic.
    /// </summary>
    public static string ForStatus(HttpStatusCode status) => (int)status switch
    {
        400 => "Alguns dados não foram aceitos. Confira os campos e tente de novo.",
        401 => "Sua sessão expirou. Entre novamente.",
        403 => "Seu usuário não tem permissão para isso.",
        404 => "Registro não encontrado. Ele pode ter sido excluído.",
        409 => "Esse registro foi alterado ou já existe. Atualize a tela e tente de novo.",
        413 => "O arquivo é grande demais.",
        415 => "Formato de arquivo não suportado.",
        422 => "Não foi possível concluir com os dados informados.",
        429 => "Muitas tentativas seguidas. Aguarde um minuto e tente de novo.",
        502 or 503 or 504 => "O servidor está indisponível no momento. Tente de novo em instantes.",
        >= 500 => "Erro no servidor. Tente de novo em instantes.",
        _ => Generic
    };
}
