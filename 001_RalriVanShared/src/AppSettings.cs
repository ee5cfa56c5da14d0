/*
 * Strongly typed configuration: AppSettings is the root, and each of its properties is a plain
 * nested class for one section such as identity, storage, seed data or an external service. The
 * classes hold no logic and only carry defaults and attribute markers for whatever fills them.
 * Required is enforced only when DataAnnotations validation is run over the filled objects. Under
 * nullable-disabled context, reference properties without initializers compile without warnings
 * and stay null until assigned.
 */
using System.ComponentModel.DataAnnotations;
using RalriVan.Shared.Security;


#nullable disable
namespace RalriVan.Shared;

/// <summary>
/// Every section property without an initializer stays null when its section is not supplied.
/// WhatsApp and ReverseProxy are created by their initializers, so they are never null unless set
/// to null explicitly.
/// </summary>
public class AppSettings
{
    public ApplicationDetail ApplicationDetail { get; set; }
    public ConnectionStrings ConnectionStrings { get; set; }
    public Identity Identity { get; set; }
    public FileStorageSettings FileStorageSettings { get; set; }
    public CloudinarySettings Cloudinary { get; set; }
    public bool UseInMemoryDatabase { get; set; }
    /// <summary>
    /// Null, not an empty array, when no origins are configured.
    /// </summary>
    public string[] Cors { get; set; }
    public string BaseURL { get; set; }
    public Seed Seed { get; set; }
    public MercadoPagoSettings MercadoPago { get; set; }
    public IFoodSettings IFood { get; set; }
    public Food99Settings Food99 { get; set; }
    public UberSettings Uber { get; set; }
    public FirebaseSettings Firebase { get; set; }
    public LocationIqSettings LocationIq { get; set; }
    public ManagerSettings Manager { get; set; }

    /// <summary>Configuração da integração com WhatsApp.</summary>
    public WhatsAppSettings WhatsApp { get; set; } = new();

    /// <summary>
    /// Configuração do proxy reverso (Nginx Proxy Manager).
    /// </summary>
    public ReverseProxySettings ReverseProxy { get; set; } = new();
}

/// <summary>
/// Definições do proxy reverso (Nginx Proxy Manager).
/// </summary>
public class ReverseProxySettings
{
    /// <summary>
    /// Host do Nginx Proxy Manager.
    /// </summary>
    public string Host { get; set; } = "nginx-proxy";
}

/// <summary>
/// Chave e URL do manager.
/// </summary>
public class ManagerSettings
{
    [Secret]
    public string Key { get; set; }
    public string Url { get; set; }
}

public class IFoodSettings
{
    /// <summary>
    /// Defaults to false, so the section stays disabled unless it is set explicitly.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>Valor padrão: URL de produção.</summary>
    public string BaseUrl { get; set; } = "https://merchant-api.ifood.com.br";
    public string ClientId { get; set; }
    [Secret]
    public string ClientSecret { get; set; }
    public string MerchantId { get; set; }
    public string GatewayUrl { get; set; }
}

public class Food99Settings
{
    public bool Enabled { get; set; }
    /// <summary>Valor padrão: URL de produção.</summary>
    public string BaseUrl { get; set; } = "https://openapi.99food.com";
    public string AppId { get; set; }
    [Secret]
    public string AppSecret { get; set; }
    public string TestAppId { get; set; }
    [Secret]
    public string TestAppSecret { get; set; }
    /// <summary>
    /// Nothing in these classes chooses between the AppId/AppSecret pair and the
    /// TestAppId/TestAppSecret pair, so any switch on TestMode happens where the settings are
    /// consumed.
    /// </summary>
    public bool TestMode { get; set; }
}

public class FirebaseSettings
{
    [Secret]
    public string ServiceAccountBase64 { get; set; }
}

public class LocationIqSettings
{
    [Secret]
    public string ApiKey { get; set; }
    public string BaseUrl { get; set; }
}

public class UberSettings
{
    public bool TestMode { get; set; }
}

public class MercadoPagoSettings
{
    public string PayerEmail { get; set; }
    public string PlatformId { get; set; }
}

public class Seed
{
    [Secret]
    public string AdminPassword { get; set; }
    [Secret]
    public string DeveloperPassword { get; set; }
}

public class ConnectionStrings
{
    /// <summary>
    /// During validation, Required rejects null and, by default, empty or whitespace-only strings.
    /// </summary>
    [Required, Secret]
    public string DefaultConnection { get; set; }
}

public class Identity
{
    [Required]
    public bool IsLocal { get; set; }
    /// <summary>
    /// The null! initializer only silences the nullable checker, so an unset Key is still null at
    /// runtime and only the Required check reports it.
    /// </summary>
    [Required, Secret]
    public string Key { get; set; } = null!;
    [Required]
    public string Issuer { get; set; } = null!;
    [Required]
    public string Audience { get; set; } = null!;
    /// <summary>
    /// A value of 10 applies whenever the setting is absent.
    /// </summary>
    public int ExpiredTime { get; set; } = 10;
}

public class CloudinarySettings
{
    /// <summary>
    /// The string.Empty defaults count as missing for Required, so an unconfigured section fails
    /// validation instead of passing with blank credentials.
    /// </summary>
    [Required]
    public string CloudName { get; set; } = string.Empty;
    [Required, Secret]
    public string ApiKey { get; set; } = string.Empty;
    [Required, Secret]
    public string ApiSecret { get; set; } = string.Empty;
}

public class FileStorageSettings
{
    /// <summary>
    /// Local applies when no provider is configured.
    /// </summary>
    public FileStorageProvider Provider { get; set; } = FileStorageProvider.Local;
}

/// <summary>
/// Dados de apresentação da aplicação.
/// </summary>
public class ApplicationDetail
{
    public string ApplicationName { get; set; }
    public string Description { get; set; }
    public string ContactWebsite { get; set; }
}
