namespace RalriVan.Shared.Models.Banner;

// Wrapper de parâmetros recebidos em queries de paginação de banners

public record BannerPageRequest(
    int PageIndex = 1,
    int PageSize = 20);
