/*
 * Declares the store configuration contract. Public store data and full panel data are read
 * separately, and most settings then have one focused update method that returns a CompanyResponse
 * inside an ApiResult. Image uploads for the logo and cover take a stream along with its file name
 * and content type. The Pix and billing calls use their own response types. Banners are returned
 * in pages and are keyed by long ids rather than Guids.
 */
using System.Threading.Tasks;
using RalriVan.Models;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Banner;
using RalriVan.Shared.Models.Billing;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Menu;
using System.IO;

namespace RalriVan.Services.Config.Interfaces;

public interface ICompanyService
{
    /// <summary>Dados públicos da loja.</summary>
    Task<MenuCompanyResponse> GetStoreAsync();
    /// <summary>Dados completos para o painel.</summary>
    Task<CompanyResponse> GetCompanyAsync();
    /// <summary>
    /// The logo parameters are optional and default to null, so company fields can be updated
    /// without sending a logo. UpdateCompanyLogoAsync takes the same three values as required
    /// arguments.
    /// </summary>
    Task<ApiResult<CompanyResponse>> UpdateCompanyAsync(UpdateCompanyRequest request, Stream? logoStream = null, string? logoFileName = null, string? logoContentType = null);
    Task<ApiResult<CompanyResponse>> UpdateCompanyColorAsync(string primaryColor);
    Task<ApiResult<CompanyResponse>> UpdateClosedAsync(bool closed);
    Task<ApiResult<CompanyResponse>> UpdateAutoAcceptOrdersAsync(bool autoAcceptOrders);
    /// <summary>
    /// Takes a nullable TimeOnly, so null is a valid argument here.
    /// </summary>
    Task<ApiResult<CompanyResponse>> UpdateCashAutoCloseAsync(System.TimeOnly? time);
    Task<ApiResult<CompanyResponse>> UpdateCashAutoOpenAsync(bool autoOpen);
    Task<ApiResult<CompanyResponse>> UpdateMenuProductOrderAsync(MenuProductOrder order);
    Task<ApiResult<CompanyResponse>> UpdateCoverAsync(Stream coverStream, string fileName, string contentType);
    /// <summary>
    /// Unlike UpdateCoverAsync, this returns only a bool result and not a CompanyResponse.
    /// </summary>
    Task<ApiResult<bool>> RemoveCoverAsync();
    Task<ApiResult<CompanyResponse>> UpdateCoverFocusAsync(UpdateCompanyCoverFocusRequest request);
    Task<ApiResult<CompanyResponse>> UpdateMenuNoticeAsync(string? notice);
    Task<ApiResult<CompanyResponse>> UpdateOpeningHoursAsync(UpdateOpeningHoursRequest request);
    /// <summary>
    /// The result is nullable, so callers must handle null for the requested width.
    /// </summary>
    Task<ThermalImageResponse?> GetThermalLogoAsync(int width);
    Task<ApiResult<CompanyPixResponse>> GetPixAsync();

    /// <summary>Mensalidade do sistema (não confundir com o Pix do delivery).</summary>
    Task<ApiResult<BillingStatusResponse>> GetBillingAsync();
    Task<ApiResult<BillingPixResponse>> CreateBillingPixAsync();
    Task<ApiResult<CompanyPixResponse>> UpdatePixAsync(UpdateCompanyPixRequest request);
    Task<ApiResult<CompanyResponse>> UpdateCompanyLogoAsync(Stream logoStream, string fileName, string contentType);
    /// <summary>
    /// Defaults to page index 1 and page size 20, which is smaller than the 100 used by the other
    /// paged listings.
    /// </summary>
    Task<PaginationResult<BannerResponse>> GetBannersAsync(int pageIndex = 1, int pageSize = 20);
    Task<ApiResult<BannerResponse>> CreateBannerAsync(CreateBannerRequest request);
    Task<ApiResult<BannerResponse>> UpdateBannerAsync(long id, UpdateBannerRequest request);
    Task<ApiResult<bool>> DeleteBannerAsync(long id);
}
