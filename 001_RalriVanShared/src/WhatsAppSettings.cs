#nullable disable
namespace RalriVan.Shared;

/// <summary>
/// Configuração da integração com WhatsApp.
/// </summary>
public class WhatsAppSettings
{
  public bool Enabled { get; set; }
}
