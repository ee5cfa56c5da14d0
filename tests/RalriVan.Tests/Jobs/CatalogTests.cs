/*
 * Drives the menu admin panels with bunit and checks the results through the app's services
 * against the shared server. It covers categories and products, pizza tables, option groups,
 * promotions and coupons, appearance and banners, the public menu link and the server's refusals.
 * Names are suffixed with _tag, and lookups by name use Single, which fails unless exactly one
 * entry matches. Page elements are looked up again inside each wait, because a re-render can
 * replace them. ConsoleOfAsync captures what the menu link writes to the console, and PhotoFile
 * hands a byte array to an upload as an IBrowserFile.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.MenuPanel;
using RalriVan.Components.Shared;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Coupon.Interfaces;
using RalriVan.Services.Item.Interfaces;
using RalriVan.Services.Menu;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Promotion.Interfaces;
using RalriVan.Services.SideDish.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.Banner;
using RalriVan.Shared.Models.Company;
using RalriVan.Shared.Models.Coupon;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.Promotion;
using RalriVan.Shared.Models.SideDish;
using RalriVan.Shared.Rules;
using IElement = AngleSharp.Dom.IElement;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// The menu admin (/cardapio): products and categories, option groups, promotions and
/// coupons, appearance and banners and the public menu link, through its tabs and
/// the app's own services against DegustApi.
/// </summary>
[Collection(AppCollection.Name)]
public class CatalogTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// Resolves a service from the app's container. GetRequiredService throws if it is not
    /// registered.
    /// </summary>
    private T Get<T>() where T : notnull => app.Services.GetRequiredService<T>();

    /// <summary>
    /// Matches a button by its trimmed text within scope. An empty scope leaves the selector as "
    /// button", which matches every button on the page. Last takes the final match in document
    /// order and throws if there is none.
    /// </summary>
    private static IElement Button(IRenderedComponent<IComponent> page, string scope, string text) =>
        page.FindAll(scope + " button").Last(b => b.TextContent.Trim() == text);

    /// <summary>
    /// Creates a category through the app's service and returns its id from the response data.
    /// </summary>
    private async Task<Guid> CategoryAsync(string name) => (await Get<ICategoryService>().CreateAsync(new(name))).Data!.Id;

    [Fact]
    public async Task ProductsTabCreatesCategoryAndProductThenPausesFeaturesAndAdjustsPrices()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<MenuPanelProducts>();
        // Waits until the products tab has loaded.
        page.WaitForAssertion(() => Assert.Contains("Nova categoria", page.Markup), Wait);

        await Button(page, "", "Nova categoria").ClickAsync(new());
        // Saving with an empty name is refused by a toast. The dialog stays open, so the name can
        // be typed into the same box.
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        Assert.Contains("O nome da categoria é obrigatório.", _toasts);
        await TypeAsync(page.Find(".e-dialog input"), "Lanches " + _tag);
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        // A local function, so every call searches the current markup. Single throws until exactly
        // one block has this title, which makes the wait below retry until the new category
        // appears.
        IElement Block() => page.FindAll("section.pn-block").Single(b => b.QuerySelector(".pn-block-title")!.TextContent == "Lanches " + _tag);
        page.WaitForAssertion(() => Block(), Wait);

        // The new block's Produto action opens the product dialog for that category.
        await Block().QuerySelectorAll(".pn-block-actions button").Single(b => b.TextContent.Trim() == "Produto").ClickAsync(new());
        await TypeAsync(page.Find(".e-dialog input.e-textbox"), "X-Salada " + _tag);
        // A price of -5 is refused. The same box is then retyped with 27,90, using the pt-BR
        // decimal comma.
        await TypeAsync(page.Find(".e-dialog input.e-numerictextbox"), "-5");
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        Assert.Contains("O preço deve ser maior que zero.", _toasts);
        await TypeAsync(page.Find(".e-dialog input.e-numerictextbox"), "27,90");
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("X-Salada " + _tag, Block().TextContent), Wait);

        // The category is new, so its only product row is the one just saved.
        IElement Row() => Block().QuerySelector(".mp-product")!;
        // Pausing marks the product as out of stock for today. The star toggles featured, seen as
        // "on" in its class.
        await Row().QuerySelector(".mp-pause")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Esgotado hoje", Row().TextContent), Wait);
        await Row().QuerySelector(".mp-star")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("on", Row().QuerySelector(".mp-star")!.ClassName), Wait);

        // +10 % on the category: 27,90 → 30,69, worked out by the server.
        await Block().QuerySelector("button[title='Ajustar preços']")!.ClickAsync(new());
        // A 10 % rise on the category: 27,90 × 1,10 = 30,69, and the price box shows that value
        // the pt-BR way.
        await TypeAsync(page.Find(".e-dialog input.e-numerictextbox"), "10");
        await Button(page, ".e-dialog", "Aplicar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("30,69", Row().QuerySelector("input[aria-label='Preço']")!.GetAttribute("value")), Wait);

        // The saved product confirms the new price, the featured flag and the category. Its pause
        // is still in force at the current time.
        var saved = (await Get<IProductService>().ListAllAsync()).Single(p => p.Name == "X-Salada " + _tag);
        Assert.Equal((30.69m, true, "Lanches " + _tag), (saved.Price, saved.Featured, saved.Category.Name));
        Assert.True(ProductPause.IsPaused(saved.PausedUntil, DateTimeOffset.UtcNow));
    }

    [Fact]
    public async Task PizzaKeepsItsTableTheFlavorPhotoAndFollowsThePriceAdjustment()
    {
        var products = Get<IProductService>();
        var category = await CategoryAsync("Pizzas " + _tag);
        // Starts as an ordinary product priced 40 in its own category, which the pizza table is
        // then saved onto.
        var product = (await products.CreateAsync(new("Pizza " + _tag, "", 40m, null!, category, []), null!)).Data!;

        // The form's first size is Grande, and Sizes[1] is the size AddSize added, renamed Média
        // with 6 slices. AddOption makes room for a second flavor.
        var form = PizzaEditor.PizzaForm.New();
        // Average prices a split pizza as the mean of its flavors' prices in the chosen size.
        form.Rule = PizzaPriceRule.Average;
        form.AddSize();
        form.Sizes[1].Name = "Média";
        form.Sizes[1].Slices = 6;
        form.AddOption(form.Flavors);
        (form.Flavors[0].Name, form.Flavors[0].Prices) = ("Calabresa", [50m, 40m]);
        (form.Flavors[1].Name, form.Flavors[1].Prices) = ("Atum", [44m, null]);
        form.Crusts[0].Prices = [0m, 0m];
        var pizza = (await products.SavePizzaAsync(product.Id, form.ToRequest())).Data!;

        // Saving makes three option groups in this order.
        Assert.Equal(["Tamanho", "Sabores", "Massa"], pizza.SideDishes.Select(g => g.Name));
        var size = pizza.SideDishes[0].Items.Single(i => i.Name == "Grande");
        var flavors = pizza.SideDishes[1].Items.ToDictionary(i => i.Name, i => i.Id);
        // Half and half, averaged: (50 + 44) / 2; the medium size has no tuna.
        var price = PizzaRules.Price(pizza.Pizza!, [new(PizzaPart.Size, size.Id), new(PizzaPart.Flavor, flavors["Calabresa"]), new(PizzaPart.Flavor, flavors["Atum"])]);
        // Grande split between Calabresa and Atum: (50 + 44) / 2 = 47.
        Assert.Equal(47m, price.Total);
        // Atum has no Média price, so asking for that pair yields null.
        Assert.Null(PizzaRules.PriceOf(pizza.Pizza!, pizza.SideDishes[0].Items.Single(i => i.Name == "Média").Id, flavors["Atum"]));
        // The pizza's own groups do not appear among the general option groups.
        Assert.DoesNotContain(await Get<ISideDishService>().GetAllAsync(), g => g.Id == pizza.SideDishes[0].Id);

        // The flavor photo is kept by the server and served back; saving the pizza again keeps it.
        var photo = new PhotoFile("calabresa.png", [0x89, 0x50, 0x4E, 0x47, 1, 2, 3]);
        // The upload returns the URL where the server serves the image. A plain HttpClient
        // download must give back the same bytes.
        var url = (await Get<IItemService>().UpdateImageAsync(flavors["Calabresa"], photo)).Data!.ImageUrl!;
        using (var http = new HttpClient())
            Assert.Equal(photo.Bytes, await http.GetByteArrayAsync(url));
        // The form is rebuilt from the saved pizza, and Atum is dropped before saving again.
        var again = PizzaEditor.PizzaForm.From(pizza);
        again.Flavors.RemoveAll(f => f.Name == "Atum");
        pizza = (await products.SavePizzaAsync(product.Id, again.ToRequest())).Data!;
        // Only Calabresa is left, and it still has the same image URL.
        Assert.Equal(url, pizza.SideDishes[1].Items.Single().ImageUrl);

        // A pizza has no price of its own: +10 % moves its flavors and it shows the cheapest.
        var adjusted = (await products.AdjustPricesAsync(new(category, PriceAdjustmentKind.Percent, 10))).Data!.Single();
        // Only Calabresa's prices move: 50 → 55 and 40 → 44.
        Assert.Equal([55m, 44m], adjusted.Pizza!.Prices.Where(p => p.Part == PizzaPart.Flavor).Select(p => p.Price));
        // The product's own price is the cheapest flavor price after the change, 44.
        Assert.Equal(44m, adjusted.Price);

        // Removing the pizza leaves a plain product with no pizza table and no option groups.
        var plain = (await products.RemovePizzaAsync(product.Id)).Data!;
        Assert.Null(plain.Pizza);
        Assert.Empty(plain.SideDishes);
    }

    [Fact]
    public async Task OptionsTabMakesAnOptionAndAGroupThatAProductOffers()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<MenuPanelOptions>();
        page.WaitForAssertion(() => Assert.Contains("Novo grupo", page.Markup), Wait);

        // The same option is created twice. The second save is refused as a duplicate, and Cancel
        // closes the dialog it leaves open.
        foreach (var _ in new[] { 1, 2 })
        {
            await Button(page, ".pn-toolbar", "Novo complemento").ClickAsync(new());
            await TypeAsync(page.Find(".e-dialog input.e-textbox"), "Bacon " + _tag);
            await TypeAsync(page.Find(".e-dialog input.e-numerictextbox"), "4,50");
            await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        }
        page.WaitForAssertion(() => Assert.Contains("Já existe uma opção com este nome.", _toasts), Wait);
        await Button(page, ".e-dialog", "Cancelar").ClickAsync(new());

        await Button(page, ".pn-toolbar", "Novo grupo").ClickAsync(new());
        await TypeAsync(page.Find(".e-dialog input.e-textbox"), "Adicionais " + _tag);
        // The first numeric box is the minimum and the second the maximum. A minimum of 3 over a
        // maximum of 2 is refused.
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[0], "3");
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[1], "2");
        // Opens the multi-select and picks the Bacon option created above.
        await page.Find(".e-dialog .e-multi-values").ClickAsync(new());
        await page.FindAll(".e-dialog .e-list-item").Single(i => i.TextContent == "Bacon " + _tag).ClickAsync(new());
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("O mínimo não pode passar do máximo.", _toasts), Wait);
        // Lowering the minimum to 0 lets the same dialog save.
        await TypeAsync(page.FindAll(".e-dialog input.e-numerictextbox")[0], "0");
        await Button(page, ".e-dialog", "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Bacon " + _tag,
            page.FindAll("section.pn-block").Single(b => b.TextContent.Contains("Adicionais " + _tag)).TextContent), Wait);

        var group = (await Get<ISideDishService>().GetAllAsync()).Single(g => g.Name == "Adicionais " + _tag);
        // The group keeps the values that were accepted: minimum 0, maximum 2.
        Assert.Equal((0, 2), (group.MinSelection, group.MaxSelection));
        // A product created with the group's id offers it. The offered group carries the same id,
        // and its item keeps the price typed as 4,50.
        var product = (await Get<IProductService>().CreateAsync(
            new("Burger " + _tag, "", 20m, null!, await CategoryAsync("Grupo " + _tag), [group.Id]), null!)).Data!;
        var offered = Assert.Single(product.SideDishes);
        Assert.Equal((group.Id, "Bacon " + _tag, 4.5m, group.Id), (offered.Id, offered.Items[0].Name, offered.Items[0].Price, offered.Items[0].SideDishId));
    }

    [Fact]
    public async Task PromotionAndCouponFromTheMarketingTabLowerAnOrder()
    {
        // The catalog supplies the Burger and the order builders used further down.
        var catalog = await OrderCatalog.CreateAsync(app.Services);
        using var context = app.Render();
        IRenderedComponent<IComponent> promotions = context.Render<MenuPanelPromotions>();
        promotions.WaitForAssertion(() => Assert.Contains("Nova promoção", promotions.Markup), Wait);
        // A value of 0 is refused and cancelled first. The second pass saves a 10 % promotion on
        // the Burger.
        foreach (var value in new[] { "0", "10" })
        {
            await Button(promotions, ".pn-toolbar", "Nova promoção").ClickAsync(new());
            await TypeAsync(promotions.Find(".e-dialog input.e-textbox"), "Happy hour " + _tag);
            await TypeAsync(promotions.Find(".e-dialog input.e-numerictextbox"), value);
            await promotions.Find(".e-dialog .e-multi-values").ClickAsync(new());
            await promotions.FindAll(".e-dialog .e-list-item").Single(i => i.TextContent == catalog.Burger.Name).ClickAsync(new());
            await Button(promotions, ".e-dialog", "Salvar").ClickAsync(new());
            promotions.WaitForAssertion(() => Assert.Contains(value == "0" ? "Informe um valor maior que zero." : "Promoção criada.", _toasts), Wait);
            if (value == "0")
                await Button(promotions, ".e-dialog", "Cancelar").ClickAsync(new());
        }
        // The saved promotion is listed as running.
        promotions.WaitForAssertion(() => Assert.Contains("Em andamento",
            promotions.FindAll(".pn-item").Single(i => i.TextContent.Contains("Happy hour " + _tag)).TextContent), Wait);

        // The coupons tab is rendered in the same context, next to the promotions tab.
        IRenderedComponent<IComponent> coupons = context.Render<MenuPanelCoupons>();
        // "a b" is refused under the code rule shown in the message and cancelled. The second code
        // is saved as a 10 % coupon.
        foreach (var code in new[] { "a b", "cupom" + _tag })
        {
            await Button(coupons, ".pn-toolbar", "Novo cupom").ClickAsync(new());
            await TypeAsync(coupons.Find(".e-dialog input.e-textbox"), code);
            await TypeAsync(coupons.Find(".e-dialog input.e-numerictextbox"), "10");
            await Button(coupons, ".e-dialog", "Salvar").ClickAsync(new());
            coupons.WaitForAssertion(() => Assert.Contains(code == "a b" ? "Use de 3 a 30 letras e números, sem espaço nem acento." : "Cupom criado.", _toasts), Wait);
            if (code == "a b")
                await Button(coupons, ".e-dialog", "Cancelar").ClickAsync(new());
        }

        // 2 × (20 − 10 %) = 36, then the coupon's 10 %: 32,40.
        var order = (await Get<IOrderService>().CreateAsync(catalog.Counter(catalog.Line(catalog.Burger, 2)) with { CouponCode = "cupom" + _tag })).Data!;
        var line = Assert.Single(order.OrderProducts!);
        Assert.Equal((2m, "Happy hour " + _tag), (line.UnitDiscount, line.PromotionName));
        Assert.Equal((36m, 3.60m, 32.40m), (order.SubTotal, order.Discount, order.TotalAmount));
        var coupon = (await Get<ICouponService>().SearchAsync(new(Code: "cupom" + _tag)))!.Items.Single();
        // Placing the order counts as one use of the coupon.
        Assert.Equal(1, coupon.Uses);

        // Sharing the coupon writes a message to the console that includes the coupon's menu link,
        // built from the server address.
        var shared = await ConsoleOfAsync(() => Get<IMenuLinkService>().ShareCouponAsync(coupon.Code, CouponRules.Describe(coupon.Kind, coupon.Value)));
        Assert.Contains(CouponRules.LinkFor(app.ApiUrl, coupon.Code), shared);
    }

    [Fact]
    public async Task AppearanceTabKeepsCoverNoticeOrderAndBanners()
    {
        var company = Get<ICompanyService>();
        // Any bytes uploaded as a PNG cover produce a cover URL.
        using (var cover = new MemoryStream([1, 2, 3, 4]))
            Assert.NotNull((await company.UpdateCoverAsync(cover, "capa.png", "image/png")).Data!.CoverUrl);
        // Focus X 70, Y 30 and zoom 1,5 come back unchanged.
        Assert.Equal((70m, 30m, 1.5m), ((await company.UpdateCoverFocusAsync(new(70, 30, 1.5m))).Data!) is var c ? (c.CoverFocusX, c.CoverFocusY, c.CoverZoom) : default);
        // An X of 150 is refused.
        Assert.False((await company.UpdateCoverFocusAsync(new(150, 30, 1))).Success);
        // A colour name is refused; only #RRGGBB is accepted.
        Assert.Equal("Use uma cor no formato #RRGGBB.", (await company.UpdateCompanyColorAsync("verde")).ErrorMessage);
        // Lowest price is checked later as the active filter and set back to Name at the end.
        Assert.True((await company.UpdateMenuProductOrderAsync(MenuProductOrder.LowestPrice)).Success);

        // Categories in the order they are sent, ahead of those never ordered.
        var first = await CategoryAsync("Bebidas " + _tag);
        var second = await CategoryAsync("Açaí " + _tag);
        // The two ids sent come first, in the order they were sent.
        var ordered = (await Get<ICategoryService>().UpdateOrderAsync([first, second])).Data!;
        Assert.Equal([first, second], ordered.Take(2).Select(x => x.Id));

        var banner = new CreateBannerRequest { Title = "Combo " + _tag, Order = 1, StartDate = DateOnly.FromDateTime(DateTime.Today) };
        // A banner without an image is refused first.
        Assert.Equal("Selecione uma imagem para o banner.", (await company.CreateBannerAsync(banner)).ErrorMessage);
        banner.ImageStream = new MemoryStream([9, 9, 9]);
        // With an image but an end date a day before the start, it is refused for the dates.
        banner.EndDate = banner.StartDate.AddDays(-1);
        Assert.Equal("A data de término deve ser posterior à data de início.", (await company.CreateBannerAsync(banner)).ErrorMessage);
        (banner.EndDate, banner.ImageStream) = (null, new MemoryStream([9, 9, 9]));
        var created = (await company.CreateBannerAsync(banner)).Data!;
        // Six more after it, so one of them stands alone on the second page of six.
        for (var i = 0; i < 6; i++)
            await company.CreateBannerAsync(new CreateBannerRequest { Title = $"Extra {i} {_tag}", Order = 9, StartDate = banner.StartDate, ImageStream = new MemoryStream([9]) });

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<MenuPanelAppearance>();
        // WaitForElement waits for the notice box to render. Typing into it saves the notice,
        // confirmed by a toast and by reading the company back.
        await TypeAsync(page.WaitForElement(".ipn textarea", Wait), "Sem entrega no Centro " + _tag);
        page.WaitForAssertion(() => Assert.Contains("Aviso salvo.", _toasts), Wait);
        Assert.Equal("Sem entrega no Centro " + _tag, (await company.GetCompanyAsync()).MenuNotice);
        page.WaitForAssertion(() => Assert.Contains("Combo " + _tag, page.Markup), Wait);
        // The product order saved above shows as the active filter.
        Assert.Contains("active", page.FindAll(".pn-filter").Single(f => f.TextContent == "Menor preço").ClassName);

        // Deleting the last page's only banner goes back to the page before, pager and all.
        await page.Find(".pn-pager button[aria-label='Próxima página']").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Página 2 de 2", page.Find(".pn-pager").TextContent), Wait);
        await page.Find(".ap-banner button[title='Excluir']").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Página 1 de 1", page.Find(".pn-pager").TextContent), Wait);
        // With that banner gone, the pager goes back to one page with six banners.
        Assert.Equal(6, page.FindAll(".ap-banner").Count);
        // The remaining Extra banners are deleted so they do not stay on the shared server.
        foreach (var extra in (await company.GetBannersAsync()).Items.Where(b => b.Title.StartsWith("Extra ")))
            await company.DeleteBannerAsync(extra.Id);

        // The update switches the banner off, then it is deleted and the product order is set back
        // to Name.
        Assert.True((await company.UpdateBannerAsync(created.Id, new UpdateBannerRequest
        { Title = created.Title, Order = 2, Active = false, StartDate = created.StartDate })).Success);
        Assert.False((await company.GetBannersAsync()).Items.Single(b => b.Id == created.Id).Active);
        Assert.True((await company.DeleteBannerAsync(created.Id)).Success);
        Assert.True((await company.UpdateMenuProductOrderAsync(MenuProductOrder.Name)).Success);
    }

    [Fact]
    public async Task MenuLinkOpensSharesAndShowsTheQrCode()
    {
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<MenuPanel>();
        page.WaitForAssertion(() => Assert.Contains("Cardápio online", page.Markup), Wait);

        // Both menu actions run inside one capture, so their console lines land in the same
        // string.
        var said = await ConsoleOfAsync(async () =>
        {
            await page.Find("li#open").ClickAsync(new());
            await page.Find("li#share").ClickAsync(new());
        });
        // Opening writes the menu address with a [navegador] prefix. Sharing writes the invitation
        // text followed by the address.
        Assert.Contains("[navegador] " + app.ApiUrl, said);
        Assert.Contains("Faça seu pedido pelo nosso cardápio digital: " + app.ApiUrl, said);

        await page.Find("li#qr").ClickAsync(new());
        // The QR dialog shows a PNG data URI, which must match the app's QR helper for the same
        // address with argument 10.
        page.WaitForAssertion(() => Assert.StartsWith("data:image/png;base64,", page.Find(".e-dialog img.qd-qr").GetAttribute("src")), Wait);
        var store = await Get<ICompanyService>().GetCompanyAsync();
        // The dialog also names the store by its trade name.
        Assert.Contains(store.TradeName, page.Find(".e-dialog").TextContent);
        Assert.Equal(RalriVan.Utilities.QrCodeHelper.ToPngDataUri(app.ApiUrl, 10), page.Find(".e-dialog img.qd-qr").GetAttribute("src"));
    }

    [Fact]
    public async Task CatalogRefusalsCarryTheServersReason()
    {
        var category = await CategoryAsync("Recusas " + _tag);
        var products = Get<IProductService>();
        Assert.True((await products.CreateAsync(new("Suco " + _tag, "", 8m, null!, category, []), null!)).Success);

        // A category that still has products cannot be deleted.
        Assert.Equal("Não é possível excluir esta categoria pois ela possui produtos associados.", (await Get<ICategoryService>().DeleteAsync(category)).ErrorMessage);
        // A name differing only in letter case counts as a duplicate.
        Assert.Equal("Já existe um produto com este nome.", (await products.CreateAsync(new("suco " + _tag, "", 9m, null!, category, []), null!)).ErrorMessage);
        // Unknown ids are refused with a message naming what was not found: a category, an option
        // item or a product.
        Assert.Equal("Categoria não encontrada.", (await products.CreateAsync(new("Chá " + _tag, "", 9m, null!, Guid.NewGuid(), []), null!)).ErrorMessage);
        Assert.Equal("Um ou mais itens selecionados não foram encontrados.",
            (await Get<ISideDishService>().CreateAsync(new CreateSideDishRequest("Molhos " + _tag, 0, 1, [Guid.NewGuid()]))).ErrorMessage);
        Assert.Equal("Um dos produtos da promoção não foi encontrado.", (await Get<IPromotionService>().CreateAsync(new CreatePromotionRequest(
            "Fantasma " + _tag, PromotionKind.Amount, 2, PromotionChannel.All, [], null, null, null, null, [Guid.NewGuid()], []))).ErrorMessage);
        // 150 % is refused as a field error keyed by Value, not as a general message.
        var tooMuch = await Get<IPromotionService>().CreateAsync(new CreatePromotionRequest(
            "Metade " + _tag, PromotionKind.Percent, 150, PromotionChannel.Counter, [], null, null, null, null, [], [category]));
        Assert.Equal("A porcentagem vai até 100.", tooMuch.FieldErrors!["Value"]);

        var coupons = Get<ICouponService>();
        var coupon = new CreateCouponRequest("dobro" + _tag, CouponKind.Amount, 5, null, null, null, null, false, false);
        Assert.True((await coupons.CreateAsync(coupon)).Success);
        // An upper-case copy of an existing code counts as a duplicate and comes with the error
        // code item_ja_existe.
        var twice = await coupons.CreateAsync(coupon with { Code = "DOBRO" + _tag.ToUpperInvariant() });
        Assert.Equal(("Já existe um cupom com esse código.", "item_ja_existe"), (twice.ErrorMessage, twice.ErrorCode));
    }

    /// <summary>What the platform head's Browser/Share stand-in writes to the console while <paramref name="act"/> runs.</summary>
    private static async Task<string> ConsoleOfAsync(Func<Task> act)
    {
        // Console.Out is swapped for a StringWriter while act runs and restored in finally, even
        // if act throws.
        var before = Console.Out;
        using var said = new StringWriter();
        Console.SetOut(said);
        try
        {
            await act();
        }
        finally
        {
            Console.SetOut(before);
        }
        // The text is read before the writer is disposed at the end of the method.
        return said.ToString();
    }

    /// <summary>A picked photo, as the browser hands it to the app.</summary>
    private sealed class PhotoFile(string name, byte[] bytes) : IBrowserFile
    {
        /// <summary>
        /// Bytes is exposed so a test can compare the upload with what the server returns.
        /// </summary>
        public byte[] Bytes => bytes;
        public string Name => name;
        /// <summary>
        /// LastModified is the current time on every read.
        /// </summary>
        public DateTimeOffset LastModified => DateTimeOffset.UtcNow;
        public long Size => bytes.Length;
        public string ContentType => "image/png";
        /// <summary>
        /// Each call returns a new stream at position 0, and maxAllowedSize is not used.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(bytes);
    }
}
