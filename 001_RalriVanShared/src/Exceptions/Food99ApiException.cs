using System.Net.Http;

namespace RalriVan.Shared.Exceptions;

/// <summary>
/// Erro de negócio devolvido pela API da 99 Entrega.
/// </summary>
public class Food99ApiException : HttpRequestException
{
    /// <summary>Não houve código de erro na resposta.</summary>
    public const int NoErrno = -1;

    /// <summary>
    /// This holds the partner's numeric error code, or NoErrno when the response had none.
    /// </summary>
    public int Errno { get; }
    /// <summary>
    /// This holds the partner's error text as received.
    /// </summary>
    public string ErrMsg { get; }

    public Food99ApiException(int errno, string errMsg)
        : base($"99Food: {errMsg} (errno {errno})")
    {
        Errno = errno;
        ErrMsg = errMsg;
    }
}
