using RalriVan.Shared.Rules;
using RalriVan.Shared.Security;

// Exemplo curto da biblioteca: assina um IP, emite um ticket de conexão, esconde os dados
// sensíveis de um JSON e soma um pedido, tudo com os valores passados na linha de comando.
if (args.Length < 6)
{
    Console.WriteLine("uso: <ip> <chave> <host-da-loja> <json> <preço-unitário> <quantidade> [frete] [desconto] [troco-para]");
    return 1;
}

var (ip, key, host, json) = (args[0], args[1], args[2], args[3]);
var culture = System.Globalization.CultureInfo.InvariantCulture;
decimal? Optional(int i) => args.Length > i ? decimal.Parse(args[i], culture) : null;

var signature = SignedClientIp.Sign(ip, key);
Console.WriteLine($"IP assinado:        {signature}");
Console.WriteLine($"Verificação:        {SignedClientIp.Verify(ip, signature, key) ?? "recusada"}");

var ticket = ConnectTicket.Create(host, key);
Console.WriteLine($"Ticket de conexão:  {ticket}");
Console.WriteLine($"Assinatura válida:  {ConnectTicket.HasValidSignature(ticket, key)}");

Console.WriteLine($"JSON para o log:    {LogRedaction.Json(json)}");

var line = OrderTotals.Line(decimal.Parse(args[4], culture), 0m, decimal.Parse(args[5], culture));
var total = OrderTotals.Total(line, Optional(6), OrderTotals.ClampDiscount(Optional(7), line, Optional(6)));
Console.WriteLine($"Total do pedido:    {total.ToString("N2", BrazilCulture.Value)}");
if (CashChange.Of(Optional(8), total) is { } change)
    Console.WriteLine($"Troco:              {change.ToString("N2", BrazilCulture.Value)}");
return 0;
