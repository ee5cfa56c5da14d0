using System.Globalization;
using System.Text;

namespace RalriVan.Shared.Rules;

/// <summary>
/// O "Pix copia e cola" (BR Code do Banco Central, no formato EMV): campos ID + tamanho + valor,
/// fechados pelo CRC16 do próprio texto. É o mesmo texto que vai no QR.
/// </summary>
public static class PixBrCode
{
    /// <summary>Identificador do arranjo Pix dentro do campo 26 (dados da conta).</summary>
    public const string Gui = "br.gov.bcb.pix";

    /// <summary>Sem identificador da transação: o código vale para qualquer pagamento.</summary>
    public const string NoTxId = "***";

    private const int MaxName = 25;
    private const int MaxCity = 15;
    private const int MaxTxId = 25;

    /// <summary>Código da chave sem valor: quem paga digita o valor no banco.</summary>
    public static string Build(string? key, string? name, string? city) =>
        Payload(key, name, city, null, NoTxId);

    /// <summary>
    /// Código com o valor da cobrança e o número do pedido como identificador (ex.: "PEDIDO123");
    /// sem número, o identificador fica em branco ("***").
    /// </summary>
    public static string ForOrder(string? key, string? name, string? city, decimal amount, int? orderNumber) =>
        Payload(key, name, city, amount, orderNumber is > 0 ? TxId("PEDIDO" + orderNumber) : NoTxId);

    private static string Payload(string? key, string? name, string? city, decimal? amount, string txId)
    {
        var text = new StringBuilder()
            .Append(Field("00", "01"))
            .Append(Field("26", Field("00", Gui) + Field("01", key?.Trim() ?? "")))
            .Append(Field("52", "0000"))
            .Append(Field("53", "986"));
        // A zero or negative amount is left out, so the payer types the value.
        if (amount is > 0)
            text.Append(Field("54", amount.Value.ToString("0.00", CultureInfo.InvariantCulture)));
        text.Append(Field("58", "BR"))
            .Append(Field("59", Plain(name, MaxName)))
            .Append(Field("60", Plain(city, MaxCity)))
            .Append(Field("62", Field("05", txId)))
            .Append("6304");
        var payload = text.ToString();
        return payload + Crc16(payload).ToString("X4", CultureInfo.InvariantCulture);
    }

    /// <summary>ID, tamanho com dois dígitos e valor. Ex.: ("58", "BR") vira "5802BR".</summary>
    private static string Field(string id, string value) =>
        id + value.Length.ToString("00", CultureInfo.InvariantCulture) + value;

    /// <summary>
    /// Nome e cidade sem acento e só com caracteres básicos, cortados no tamanho do campo, que
    /// é o que os bancos leem. Ex.: "São Paulo" vira "Sao Paulo".
    /// </summary>
    private static string Plain(string? text, int max)
    {
        var plain = new StringBuilder();
        foreach (var c in (text ?? "").Trim().Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
            if (c is >= ' ' and <= '~') plain.Append(c);
        }
        var value = plain.ToString().Trim();
        return value.Length > max ? value[..max].TrimEnd() : value;
    }

    /// <summary>O identificador aceita só letras e números, até 25.</summary>
    private static string TxId(string value)
    {
        var id = new string(value.Where(char.IsAsciiLetterOrDigit).ToArray());
        return id.Length > MaxTxId ? id[..MaxTxId] : id;
    }

    /// <summary>
    /// CRC16-CCITT (polinômio 0x1021, valor inicial 0xFFFF) sobre o texto, "6304" incluído.
    /// </summary>
    public static ushort Crc16(string payload)
    {
        ushort crc = 0xFFFF;
        foreach (var b in Encoding.UTF8.GetBytes(payload))
        {
            crc ^= (ushort)(b << 8);
            for (var bit = 0; bit < 8; bit++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
        }
        return crc;
    }
}
