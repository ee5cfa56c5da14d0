using RalriVan.Handlers;
using RalriVan.Services.Connection;
using Microsoft.Extensions.DependencyInjection;

namespace RalriVan.Extensions;

public static class HttpClientExtensions
{
    /// <summary>
    /// Endereço onde os releases do app são publicados — feed de updates
    /// do Velopack, separado da API.
    /// </summary>
    private const string UpdateFeedBaseUrl = "https://releases.app-updates.example/releases";

    // Timeout de conexão aplicado a toda chamada HTTP feita pelos clientes
    // registrados aqui: a ausência de rede vira um erro em segundos em vez de
    // deixar a chamada pendurada. O timeout da requisição inteira fica em 1 min.
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(8);

    public static IServiceCollection AddHttpClientCustom(this IServiceCollection services)
    {
        // Transient because the factory builds a new handler chain for each pipeline; shared
        // state, such as the refresh lock, lives in static fields.
        services.AddTransient<AuthenticationDelegatingHandler>();

        // Loga as chamadas HTTP feitas pelo app. Embrulhando o Authentication,
        // o log enxerga o resultado final (já depois do refresh e dos retries).
        services.AddTransient<ApiLogHandler>();
        
        
        // This name must match ClientName in AuthenticationDelegatingHandler.
        services.AddHttpClient("degustApi", (sp, c) => {
            var endpoint = sp.GetRequiredService<IServerEndpoint>();
            // With no endpoint set, an unresolvable .invalid host makes calls fail with a
            // name-resolution error, which the auth handler turns into the offline 503.
            c.BaseAddress = new Uri(endpoint.BaseUrl ?? "https://nao-configurado.invalid");
            c.DefaultRequestHeaders.Add("Accept", "application/json");
            // The 1 min covers the whole call, so the connect retries in the auth handler all
            // share this one budget.
            c.Timeout = TimeSpan.FromMinutes(1);
        })
        .ConfigurePrimaryHttpMessageHandler(CreatePrimaryHandler)
        // Ordem da pipeline: ApiLogHandler primeiro = camada externa, então enxerga
        // o resultado final (depois do refresh de token e dos retries de conexão) e
        // loga cada chamada UMA vez, com o tempo total.
        .AddHttpMessageHandler<ApiLogHandler>()
        .AddHttpMessageHandler<AuthenticationDelegatingHandler>();

        // Cliente SEM auth para a chamada de refresh — fica completamente
        // fora do AuthenticationDelegatingHandler.
        services.AddHttpClient("degustApiNoAuth", (sp, c) => {
            var endpoint = sp.GetRequiredService<IServerEndpoint>();
            c.BaseAddress = new Uri(endpoint.BaseUrl ?? "https://nao-configurado.invalid");
            c.DefaultRequestHeaders.Add("Accept", "application/json");
            c.Timeout = TimeSpan.FromMinutes(1);
        })
        .ConfigurePrimaryHttpMessageHandler(CreatePrimaryHandler);

        return services;
    }

    /// <summary>
    /// Handler primário dos HttpClient registrados aqui: um SocketsHttpHandler
    /// com o <see cref="ConnectTimeout"/> declarado.
    /// </summary>
    private static HttpMessageHandler CreatePrimaryHandler() => new SocketsHttpHandler
    {
        ConnectTimeout = ConnectTimeout
    };

    /// <summary>
    /// URL base do feed de updates (canal "releases").
    /// </summary>
    public static string GetUpdateFeedUrl() => UpdateFeedBaseUrl;

}
