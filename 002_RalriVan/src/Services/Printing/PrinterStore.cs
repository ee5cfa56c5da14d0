using System.Text.Json;
using RalriVan.Models;
using RalriVan.Shared.Enums;
using Microsoft.Maui.Storage;

namespace RalriVan.Services.Printing;

/// <summary>
/// As impressoras ficam no Preferences (JSON, mesmo padrão do restante do app).
/// Guardar em preferências locais é intencional: impressora é configuração POR APARELHO — o caixa de
/// uma unidade não pode imprimir no cupom de outra atrás do balcão por causa de um cadastro compartilhado.
/// </summary>
public class PrinterStore : IPrinterStore
{
    private const string Key = "thermal_printers";

    /// <summary>Chamado quando a lista é alterada (outras telas podem atualizar).</summary>
    public event Action? Changed;

    /// <summary>Lista completa, ordenada na exibição pelo chamador.</summary>
    public List<PrinterConfig> GetAll()
    {
        var json = Preferences.Get(Key, "[]");
        try
        {
            // A stored JSON "null" becomes an empty list.
            var list = JsonSerializer.Deserialize<List<PrinterConfig>>(json) ?? [];
            // Migração: versão anterior tinha um único toggle "Imprimir ao Confirmar" — esses cadastros
            // não sabem ainda em que status imprimir, então a gente assume o comportamento histórico
            // (imprime na confirmação).
            foreach (var p in list)
                if (p.AutoPrintStatuses.Count == 0 && p.AutoPrint)
                    p.AutoPrintStatuses.Add(OrderStatus.InPreparation);
            return list;
        }
        catch
        {
            return [];
        }
    }

    public void Save(PrinterConfig printer)
    {
        var list = GetAll();
        // This is an upsert by Id. The existing entry is replaced whole, and the list order is
        // kept.
        var i = list.FindIndex(p => p.Id == printer.Id);
        if (i >= 0) list[i] = printer;
        else list.Add(printer);
        Persist(list);
    }

    public void Remove(Guid id)
    {
        var list = GetAll();
        list.RemoveAll(p => p.Id == id);
        Persist(list);
    }

    private void Persist(List<PrinterConfig> list)
    {
        Preferences.Set(Key, JsonSerializer.Serialize(list));
        // Fires after every write, even when Remove matched nothing.
        Changed?.Invoke();
    }
}
