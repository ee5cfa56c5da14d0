/*
 * Tests the registration pages for cities, neighborhoods, tables, customers, users and couriers by
 * clicking through bUnit-rendered pages. Each result is then checked through the app's services,
 * and external events go through the stub endpoints. Names are made unique with Unique or random
 * numbers, so each test finds its own rows among data left by other tests. The server's answers
 * are read from _toasts. Submitting the same form twice checks the duplicate refusals. The tests
 * also check rules behind the pages: records with dependent data cannot be deleted, users sign in
 * with their role or are refused, and courier statements and settlement are worked out from
 * deliveries.
 */
using IElement = AngleSharp.Dom.IElement;
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RalriVan.Components.Pages.Auth;
using RalriVan.Components.Pages.Cities;
using RalriVan.Components.Pages.Couriers;
using RalriVan.Components.Pages.Customers;
using RalriVan.Components.Pages.Neighborhoods;
using RalriVan.Components.Pages.Tables;
using RalriVan.Components.Pages.Users;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Category.Interfaces;
using RalriVan.Services.City.Interfaces;
using RalriVan.Services.Courier.Interfaces;
using RalriVan.Services.Customer.Interfaces;
using RalriVan.Services.Neighborhood.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Order.Interfaces;
using RalriVan.Services.Product.Interfaces;
using RalriVan.Services.Table.Interfaces;
using RalriVan.Services.User.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Category;
using RalriVan.Shared.Models.City;
using RalriVan.Shared.Models.Courier;
using RalriVan.Shared.Models.Customer;
using RalriVan.Shared.Models.Neighborhood;
using RalriVan.Shared.Models.Order;
using RalriVan.Shared.Models.OrderProduct;
using RalriVan.Shared.Models.Product;
using RalriVan.Shared.Models.User;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests.Jobs;

/// <summary>
/// Registrations: cities, neighborhoods, tables, customers, couriers
/// and users, through their pages and the app's services against DegustApi.
/// </summary>
[Collection(AppCollection.Name)]
public class RegistrationTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// For example, "Cidade" becomes "Cidade 3f9a1c", the space followed by the first six hex
    /// digits of a new Guid.
    /// </summary>
    private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N")[..6];

    /// <summary>
    /// Opens the combobox and clicks the first option whose trimmed text equals option exactly.
    /// First throws if no such option is rendered.
    /// </summary>
    private static async Task PickAsync(IRenderedComponent<IComponent> page, IElement combo, string option)
    {
        await combo.ClickAsync(new());
        await page.FindAll("[role=option]").First(o => o.TextContent.Trim() == option).ClickAsync(new());
    }

    [Fact]
    public async Task CityAndNeighborhoodAreMadeOnTheirPagesWithTheFee()
    {
        var city = Unique("Cidade");
        using var context = app.Render();
        IRenderedComponent<IComponent> cities = context.Render<Cities>();
        cities.WaitForAssertion(() => Button(cities, "Nova Cidade"), Wait);
        // The second one is the same city: the server refuses it.
        foreach (var toast in new[] { "Cidade criada.", "Já existe uma cidade com este nome." })
        {
            await Button(cities, "Nova Cidade").ClickAsync(new());
            // The same name and state are entered on both passes. The first pass expects the
            // creation toast, and the second expects the server's duplicate refusal.
            await TypeAsync(cities.Find(".e-dialog input"), city);
            await PickAsync(cities, cities.Find(".e-dialog [role=combobox]"), "MG");
            await Button(cities, "Salvar").ClickAsync(new());
            cities.WaitForAssertion(() => Assert.Contains(toast, _toasts), Wait);
        }

        // Grid search by name, on the server.
        await TypeAsync(cities.Find(".cg-search-field input"), city[^6..]);
        await Button(cities, "Buscar").ClickAsync(new());
        // Each row is reduced to its first two cells joined together, name then state. Only one
        // row may remain, and it must be this city in MG.
        cities.WaitForAssertion(() => Assert.Equal([city + "MG"],
            cities.FindAll(".e-grid tbody tr").Select(r => string.Concat(r.QuerySelectorAll("td").Take(2).Select(td => td.TextContent.Trim())))), Wait);

        IRenderedComponent<IComponent> neighborhoods = context.Render<Neighborhoods>();
        neighborhoods.WaitForAssertion(() => Button(neighborhoods, "Novo Bairro"), Wait);
        var name = Unique("Bairro");
        await Button(neighborhoods, "Novo Bairro").ClickAsync(new());
        var inputs = neighborhoods.FindAll(".e-dialog input");
        await TypeAsync(inputs[0], name);
        await PickAsync(neighborhoods, neighborhoods.Find(".e-dialog [role=combobox]"), city);
        // The inputs are found again after the pick because the dialog re-renders. The fee is
        // typed with a comma and read as 7.5, as the check below shows.
        await TypeAsync(neighborhoods.FindAll(".e-dialog input")[1], "7,5");
        await Button(neighborhoods, "Salvar").ClickAsync(new());
        neighborhoods.WaitForAssertion(() => Assert.Contains("Bairro criado com sucesso.", _toasts), Wait);

        var created = (await app.Services.GetRequiredService<INeighborhoodService>().GetAllAsync())!
            .Single(n => n.Name == name);
        // The neighborhood holds the city it was given in the combobox, together with that city's
        // state.
        Assert.Equal((city, "MG", 7.5m), (created.City.Name, created.City.State, created.FixedDeliveryFee!.Value));

        // A city that still has neighborhoods stays.
        var delete = await app.Services.GetRequiredService<ICityService>().DeleteAsync(created.City.Id);
        Assert.Equal("Esta cidade tem bairros cadastrados e não pode ser excluída.", delete.ErrorMessage);
    }

    [Fact]
    public async Task TablesTakeTheNextNumberRefuseARepeatAndRenewTheirQr()
    {
        var tables = app.Services.GetRequiredService<ITableService>();
        // The next number is the highest existing number plus one. DefaultIfEmpty turns an empty
        // list into 0, so with no tables the next number is 1.
        var next = ((await tables.ListAllAsync())!.Select(t => t.Number).DefaultIfEmpty().Max()) + 1;

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Tables>();
        page.WaitForAssertion(() => Button(page, "Nova mesa"), Wait);
        await Button(page, "Nova mesa").ClickAsync(new());
        // The form starts at the next free number.
        page.WaitForAssertion(() => Assert.Equal(next.ToString("N0", BrazilCulture.Value), page.Find(".e-dialog input").GetAttribute("value")), Wait);
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".tb-number"), n => n.TextContent == next.ToString()), Wait);

        await Button(page, "Nova mesa").ClickAsync(new());
        await TypeAsync(page.Find(".e-dialog input"), next);
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Já existe uma mesa com este número.", _toasts), Wait);
        // The dialog stays open after the refusal, so it is closed before the edit step.
        await Button(page, "Cancelar").ClickAsync(new());

        // Reserved by hand, from the edit form.
        var tile = page.FindAll(".tb-tile").Single(t => t.QuerySelector(".tb-number")!.TextContent == next.ToString());
        await tile.QuerySelector("button[title=Editar]")!.ClickAsync(new());
        await PickAsync(page, page.Find(".e-dialog [role=combobox]"), "Reservada");
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Equal("Reservada", page.FindAll(".tb-tile")
            .Single(t => t.QuerySelector(".tb-number")!.TextContent == next.ToString()).QuerySelector(".pn-tag")!.TextContent), Wait);

        var before = (await tables.ListAllAsync())!.Single(t => t.Number == next);
        Assert.Equal(TableStatus.Reserved, before.Status);
        tile = page.FindAll(".tb-tile").Single(t => t.QuerySelector(".tb-number")!.TextContent == next.ToString());
        await tile.QuerySelectorAll("button").First(b => b.TextContent.Trim() == "QR").ClickAsync(new());
        await Button(page, "Regerar token").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Novo QR gerado — o QR antigo deixou de valer.", _toasts), Wait);
        var after = (await tables.ListAllAsync())!.Single(t => t.Number == next);
        // Regenerating gives the table a new non-blank token in place of the old one.
        Assert.NotEqual(before.QrToken, after.QrToken);
        Assert.False(string.IsNullOrWhiteSpace(after.QrToken));
    }

    [Fact]
    public async Task CustomersAreCountedFromTheirOrdersBySegmentAndGreetedOnWhatsApp()
    {
        var name = Unique("Cliente");
        // A random eight-digit number after 119 gives a phone that other runs are very unlikely to
        // have used.
        var phone = "119" + Random.Shared.Next(10_000_000, 99_999_999);
        // The month is taken in Brazil time, so the birthday always falls in the month the
        // birthday segment filters on.
        var month = StoreRules.ToBrazil(DateTimeOffset.UtcNow).Month;
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Customers>();
        page.WaitForAssertion(() => Button(page, "Novo Cliente"), Wait);
        foreach (var toast in new[] { "Cliente criado.", "Cliente já cadastrado com este telefone." })
        {
            await Button(page, "Novo Cliente").ClickAsync(new());
            var inputs = page.FindAll(".e-dialog input");
            await TypeAsync(inputs[0], name);
            await TypeAsync(inputs[1], phone);
            var combos = page.FindAll(".e-dialog [role=combobox]");
            await PickAsync(page, combos[0], "07");
            await PickAsync(page, page.FindAll(".e-dialog [role=combobox]")[1], BirthdayRules.MonthName(month));
            await Button(page, "Salvar").ClickAsync(new());
            // The second one repeats the phone.
            page.WaitForAssertion(() => Assert.Contains(toast, _toasts), Wait);
        }
        // After the duplicate refusal the dialog is still open, and this closes it.
        await Button(page, "Cancelar").ClickAsync(new());

        // Two delivery orders and a cancelled one, by the customer's phone.
        var neighborhood = await NeighborhoodAsync();
        var product = await Sale.ProductAsync(app.Services, Unique("Pastel"), 12);
        var orders = app.Services.GetRequiredService<IOrderService>();
        var placed = new List<OrderResponse>();
        // Quantities 1, 2 and 3 give three orders. The third is cancelled, so spent adds up only
        // the first two totals.
        foreach (var quantity in new[] { 1m, 2m, 3m })
        {
            var order = await orders.CreateAsync(new CreateOrderRequest(name, phone, null, "Rua das Palmeiras", neighborhood.Id, null, null,
                OrderSource.Counter, [new CreateOrderProductRequest(product.Id, quantity, [])], DeliveryNumber: "12"));
            Assert.True(order.Success, order.ErrorMessage);
            placed.Add(order.Data!);
        }
        Assert.True((await orders.UpdateStatusAsync(placed[2].Id, OrderStatus.Cancelled, null, "desistiu")).Success);
        var spent = placed[0].TotalAmount + placed[1].TotalAmount;

        // Each segment as the server filters it: this customer ordered twice just now.
        var shown = new Dictionary<string, List<string>?>();
        foreach (var segment in new[] { "Mais frequentes", "Aniversariantes do mês", "Novos", "Sumidos" })
        {
            await Button(page, segment).ClickAsync(new());
            // From the second segment on, "itens" is already in the markup from the segment
            // before. So the fixed pause is what gives the new filter time to apply before the row
            // is read.
            await Task.Delay(300);
            page.WaitForAssertion(() => Assert.Contains("itens", page.Markup), Wait);
            // The row's trimmed cells are kept, or null when the customer is not in the segment.
            shown[segment] = page.FindAll(".e-grid tbody tr").FirstOrDefault(r => r.TextContent.Contains(name))?
                .QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToList();
        }
        // Having just ordered, the customer cannot be among the lapsed ones, while the birthday
        // and new segments both include them.
        Assert.Null(shown["Sumidos"]);
        Assert.NotNull(shown["Aniversariantes do mês"]);
        Assert.NotNull(shown["Novos"]);
        var cells = shown["Mais frequentes"]!;
        // The order count is 2 because the cancelled order is left out, and the amount is the same
        // two-order sum kept in spent.
        Assert.Equal("2", cells[3]);
        Assert.Equal("R$ " + spent.ToString("N2", BrazilCulture.Value), cells[4]);
        Assert.Equal($"07/{month:00}", cells[5]);
        // The address cell joins street, number and neighborhood name.
        Assert.Equal($"Rua das Palmeiras, 12 - {neighborhood.Name}", cells[6]);

        // A customer with orders is kept.
        var customer = (await app.Services.GetRequiredService<ICustomerService>().SearchAsync(new CustomerFilterRequest(1, 10, name)))!.Items.Single();
        Assert.Equal("Este cliente tem pedidos e não pode ser excluído.",
            (await app.Services.GetRequiredService<ICustomerService>().DeleteAsync(customer.Id)).ErrorMessage);

        // The greeting goes out through the Launcher stand-in as a wa.me link.
        await Button(page, "Aniversariantes do mês").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains(name, page.Find(".e-grid tbody").TextContent), Wait);
        var row = page.FindAll(".e-grid tbody tr").First(r => r.TextContent.Contains(name));
        await row.QuerySelector("button[title=WhatsApp]")!.ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Enviar no WhatsApp", page.Markup), Wait);
        // Console output is redirected to capture what the opener writes. It is restored in
        // finally even if the click throws, so other tests keep the real console.
        var console = Console.Out;
        using var opened = new StringWriter();
        Console.SetOut(opened);
        try
        {
            await Button(page, "Enviar no WhatsApp").ClickAsync(new());
        }
        finally
        {
            Console.SetOut(console);
        }
        // The opened address carries the 55 country code before the phone, with the greeting text
        // after it.
        Assert.StartsWith($"[abrir] https://wa.me/55{phone}?text=Feliz anivers", opened.ToString());
    }

    /// <summary>
    /// Creates a new city in SP and a neighborhood with a fee of 4. It fails the calling test right
    /// away if the neighborhood is refused.
    /// </summary>
    private async Task<NeighborhoodResponse> NeighborhoodAsync()
    {
        var city = await app.Services.GetRequiredService<ICityService>().CreateAsync(new CreateCityRequest(Unique("Cidade"), "SP"));
        var neighborhood = await app.Services.GetRequiredService<INeighborhoodService>().CreateAsync(
            new CreateNeighborhoodRequest(Unique("Bairro"), city.Data!.Id, 4));
        Assert.True(neighborhood.Success, neighborhood.ErrorMessage);
        return neighborhood.Data!;
    }

    [Fact]
    public async Task NewUserSignsInWithTheRoleAndPasswordGivenOnTheUsersPage()
    {
        var userName = "u" + Guid.NewGuid().ToString("N")[..8];
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Users>();
        page.WaitForAssertion(() => Button(page, "Novo Usuário"), Wait);
        // The weak password is refused beside its field; the strong one makes the user.
        foreach (var (password, toast) in new[] { ("fraca1", CourierRules.PasswordRuleMessage), ("Cozinha#1", "Usuário criado com sucesso.") })
        {
            await Button(page, "Novo Usuário").ClickAsync(new());
            // Radio buttons are left out, so positions 0 to 3 are user name, display name,
            // password and confirmation.
            var inputs = page.FindAll(".e-dialog input:not([type=radio])");
            await TypeAsync(inputs[0], userName);
            await TypeAsync(page.FindAll(".e-dialog input:not([type=radio])")[1], "Chef " + userName);
            await TypeAsync(page.FindAll(".e-dialog input:not([type=radio])")[2], password);
            await TypeAsync(page.FindAll(".e-dialog input:not([type=radio])")[3], password);
            await page.Find(".e-dialog input[type=radio][value=Chef]").ClickAsync(new());
            await Button(page, "Criar").ClickAsync(new());
            page.WaitForAssertion(() => Assert.Contains(toast, _toasts), Wait);
        }
        // The grid shows the Chef role as "Cozinheiro" and the new user as active.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".e-grid tbody tr"),
            r => r.TextContent.Contains(userName) && r.TextContent.Contains("Cozinheiro") && r.TextContent.Contains("Ativo")), Wait);

        var users = app.Services.GetRequiredService<IUserService>();
        Assert.True((await users.SetPasswordAsync(new SetUserPasswordRequest(userName, "Nova#123"))).Success);
        var auth = app.Services.GetRequiredService<IAuthService>();
        // After SetPasswordAsync the password given at creation is rejected with the generic
        // credentials message.
        Assert.Equal("Usuário ou senha inválidos.", (await auth.LoginAsync(new LoginRequest(userName, "Cozinha#1"))).ErrorMessage);

        // Signed in on the login page, the new user lands on the kitchen.
        await context.Services.GetRequiredService<ISessionService>().LogoutAsync();
        IRenderedComponent<IComponent> login = context.Render<Login>();
        login.WaitForAssertion(() => Assert.Contains("Servidor: " + app.ApiUrl, login.Markup), Wait);
        await TypeAsync(login.FindAll("input")[0], userName);
        await TypeAsync(login.FindAll("input")[1], "Nova#123");
        await login.Find("button.login-submit").ClickAsync(new());
        var navigation = context.Services.GetRequiredService<NavigationManager>();
        login.WaitForAssertion(() => Assert.EndsWith("/kitchen", navigation.Uri), Wait);
        // The roles are read through auth, which the login page has just signed in, so they are
        // the new user's roles.
        Assert.Equal(["Chef"], await auth.GetRolesAsync());

        // Deactivated, the user can no longer sign in.
        Assert.True((await auth.LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
        // Setting the active flag to false is what makes the next login fail.
        Assert.True((await users.UpdateAsync(new ApplicationUserUpdateRequest(userName, "Chef " + userName, false, "", ""))).Success);
        var refused = await auth.LoginAsync(new LoginRequest(userName, "Nova#123"));
        Assert.False(refused.Success);
        // The admin signs in again at the end, so the tests that follow start from the admin
        // session.
        Assert.True((await auth.LoginAsync(new LoginRequest("admin", AppFixture.AdminPassword))).Success);
    }

    [Fact]
    public async Task CourierStatementAndSettlementComeFromTheDeliveries()
    {
        var name = Unique("Entregador");
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<Couriers>();
        page.WaitForAssertion(() => Button(page, "Novo entregador"), Wait);
        await Button(page, "Novo entregador").ClickAsync(new());
        // The values follow the dialog's input order: name, phone, vehicle, plate, fee per
        // delivery "7,5", and password.
        string[] values = [name, "11" + Random.Shared.Next(900_000_000, 999_999_999), "Moto", "ABC1D23", "7,5", "Moto#123"];
        for (var i = 0; i < values.Length; i++)
            await TypeAsync(page.FindAll(".e-dialog input")[i], values[i]);
        await Button(page, "Salvar").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Entregador cadastrado.", _toasts), Wait);

        // Two deliveries the courier made: one paid in cash at the door, one by Pix.
        var courier = (await app.Services.GetRequiredService<ICourierService>().GetActiveAsync()).Single(c => c.Name == name);
        var neighborhood = await NeighborhoodAsync();
        // A drink: no kitchen, so the order can be ready at once.
        var category = await app.Services.GetRequiredService<ICategoryService>().CreateAsync(new CreateCategoryRequest(Unique("Bebidas")));
        var product = (await app.Services.GetRequiredService<IProductService>().CreateAsync(
            new CreateProductRequest(Unique("Suco"), "", 30, null!, category.Data!.Id, [], SendToKitchen: false), null)).Data!;
        // Adds up only the totals of orders paid in cash, which is the money the courier holds.
        var cash = 0m;
        foreach (var method in new[] { PaymentMethod.Cash, PaymentMethod.PixKey })
        {
            var order = await app.Services.GetRequiredService<IOrderService>().CreateAsync(new CreateOrderRequest(
                "Cliente", null, null, "Rua A", neighborhood.Id, null, null, OrderSource.Counter,
                [new CreateOrderProductRequest(product.Id, 1, [])], PaymentMethod: method));
            Assert.True(order.Success, order.ErrorMessage);
            Assert.True((await app.Services.GetRequiredService<IOrderService>().UpdateStatusAsync(order.Data!.Id, OrderStatus.ReadyForDelivery)).Success);
            Assert.True((await app.Services.GetRequiredService<ICourierService>().AssignAsync(order.Data.Id, courier.Id)).Success);
            (await StubAsync($"/stub/courier/{order.Data.Id}/Delivered")).EnsureSuccessStatusCode();
            cash += method == PaymentMethod.Cash ? order.Data.TotalAmount : 0;
        }

        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".cr-item"), c => c.TextContent.Contains(name)), Wait);
        await page.FindAll(".cr-item").First(c => c.TextContent.Contains(name)).QuerySelectorAll("button")
            .First(b => b.TextContent.Trim() == "Acerto").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Entregas feitas", page.Markup), Wait);
        var rows = page.FindAll(".cr-statement .cr-row").Select(r => r.QuerySelector("strong")!.TextContent).ToList();
        // The statement rows are: 2 deliveries; fees of 2 × 7,5 = 15; cash collected; and cash −
        // 15, the amount the courier hands back.
        Assert.Equal(["2", "R$ " + 15m.ToString("N2"), "R$ " + cash.ToString("N2"), "R$ " + (cash - 15).ToString("N2")], rows);

        // Fees paid from the drawer need an open one.
        var register = app.Services.GetRequiredService<ICashRegisterService>();
        // Any open register is closed, so the cash settlement that follows is refused.
        if ((await register.GetCurrentAsync()).Current is not null)
            Assert.True((await register.CloseAsync(new CloseCashRegisterRequest(0, "fim de outro teste"))).Success);
        await Button(page, "Fazer acerto").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Abra o caixa para fazer o acerto do entregador.", _toasts), Wait);
        // Settling by PIX / transfer goes through with no open register.
        await Button(page, "PIX / transferência").ClickAsync(new());
        await Button(page, "Fazer acerto").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains($"Acerto feito. {name} devolve R$ {cash - 15:N2}.", _toasts), Wait);

        var statement = await app.Services.GetRequiredService<ICourierService>().GetStatementAsync(courier.Id);
        // After settlement no deliveries or balance are left, so a second settlement is refused.
        Assert.Equal((0, 0m), (statement!.Deliveries, statement.Balance));
        Assert.Equal("Não há entregas pendentes de acerto para este entregador.",
            (await app.Services.GetRequiredService<ICourierService>().SettleAsync(courier.Id, false)).ErrorMessage);

        // Off duty in the courier app: the list says so and "Disponíveis" leaves the courier out.
        (await StubAsync($"/stub/courier/{courier.Id}/availability", new SetCourierAvailabilityRequest(false))).EnsureSuccessStatusCode();
        IRenderedComponent<IComponent> list = context.Render<Couriers>();
        list.WaitForAssertion(() => Assert.Contains("Indisponível", list.FindAll(".cr-item").Single(e => e.TextContent.Contains(name)).TextContent), Wait);
        await Button(list, "Disponíveis").ClickAsync(new());
        list.WaitForAssertion(() => Assert.DoesNotContain(list.FindAll(".cr-item"), e => e.TextContent.Contains(name)), Wait);
    }
}
