namespace RalriVan.Shared.Constants;

/// <summary>
/// Portuguese progress labels for checking the infrastructure, an external service and the
/// database.
/// </summary>
public static class HealthCheck
{
    public const string InfrastructureCheck = "Verificando a infraestrutura";
    public const string ExternalServiceCheck = "Verificando o servico externo";
    public const string DBHealthCheck = "Verificando o banco de dados";
}
