/*
 * Opens and shares the store's digital menu link through the MAUI Browser and Share APIs. The link
 * is taken from the server endpoint's BaseUrl. Each action first checks that address exists, and
 * reports a missing address or any thrown exception through the toast service instead of throwing.
 * ShareAsync and ShareCouponAsync differ only in how they build the link and the share text passed
 * to ShareLinkAsync.
 */
using RalriVan.Services.Connection;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Shared.Rules;
using RalriVan.Utilities;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace RalriVan.Services.Menu
{
    public class MenuLinkService : IMenuLinkService
    {
        private readonly IServerEndpoint _endpoint;
        private readonly IToastService _toast;

        public MenuLinkService(IServerEndpoint endpoint, IToastService toast)
        {
            _endpoint = endpoint;
            _toast = toast;
        }

        /// <summary>
        /// The address is read from the endpoint on every access, not cached here.
        /// </summary>
        public string? Url => _endpoint.BaseUrl;

        public async Task OpenAsync()
        {
            if (Url is null) { _toast.Error("Endereço da loja não configurado."); return; }

            try
            {
                await Browser.Default.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                _toast.Error($"Não foi possível abrir o cardápio. {ErrorText.Of(ex)}");
            }
        }

        public Task ShareAsync() =>
            ShareLinkAsync(url => url, "Cardápio digital", "Faça seu pedido pelo nosso cardápio digital:");

        public Task ShareCouponAsync(string code, string description)
        {
            var normalized = CouponRules.Normalize(code);
            // A null description adds nothing. Otherwise the description is lowercased and wrapped
            // in parentheses, so "Frete Grátis" becomes " (frete grátis)" after the code.
            var detail = description is null ? "" : $" ({description.ToLowerInvariant()})";

            return ShareLinkAsync(
                url => CouponRules.LinkFor(url, normalized),
                $"Cupom {normalized}",
                $"Use o cupom {normalized}{detail} no nosso cardápio digital:");
        }

        /// <summary>
        /// The toast's action button calls OpenAsync, which does its own address check.
        /// </summary>
        public void NotifyUpdated(string message) =>
            _toast.SuccessWithAction(message, "Ver cardápio", OpenAsync);

        private async Task ShareLinkAsync(Func<string, string> link, string title, string text)
        {
            if (Url is null) { _toast.Error("Endereço da loja não configurado."); return; }

            try
            {
                // The link function is applied only after the null check above, so it is given an
                // actual address.
                await Share.Default.RequestAsync(new ShareTextRequest { Title = title, Text = text, Uri = link(Url) });
            }
            catch (Exception ex)
            {
                _toast.Error($"Não foi possível compartilhar o link. {ErrorText.Of(ex)}");
            }
        }
    }
}
