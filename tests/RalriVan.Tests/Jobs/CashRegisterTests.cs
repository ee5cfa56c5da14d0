/*
 * Runs the cash register end to end. Opening, movements, closing and the later count go through
 * the CashRegister and CashRegisterReport pages, while totals and refusals are checked through
 * ICashRegisterService, IPaymentService and ICompanyService. All tests share one server, so setup
 * closes any register still open. Tests that switch the company's automatic open or close put the
 * setting back in a finally block. PdfTextAsync reads back the PDFs the pages open: it waits for
 * the file, extracts its text and deletes it, so a later call waits for a fresh file.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using RalriVan.Components.Pages.CashRegister;
using RalriVan.Services.Auth.Interfaces;
using RalriVan.Services.CashRegister.Interfaces;
using RalriVan.Services.Config.Interfaces;
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Services.Payment.Interfaces;
using RalriVan.Shared.Enums;
using RalriVan.Shared.Models.Auth;
using RalriVan.Shared.Models.CashRegister;
using RalriVan.Shared.Models.Payment;
using RalriVan.Shared.Rules;

namespace RalriVan.Tests.Jobs;

/// <summary>Cash register and its report, through the pages and the app's CashRegisterService.</summary>
[Collection(AppCollection.Name)]
public class CashRegisterTests(AppFixture fixture) : JobTest(fixture)
{
    /// <summary>
    /// The base setup runs first. A leftover register is closed with zero counted, and that close
    /// must succeed or the test fails before it starts.
    /// </summary>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Shared server: start from no open register.
        if ((await Cash.GetCurrentAsync()).Current is not null)
            Assert.True((await Cash.CloseAsync(new CloseCashRegisterRequest(0, "fim de outro teste"))).Success);
    }

    /// <summary>
    /// Resolved from the app's container on each access.
    /// </summary>
    private ICashRegisterService Cash => app.Services.GetRequiredService<ICashRegisterService>();

    [Fact]
    public async Task OpenMoveAndCloseShowsTheDifferenceTheServerComputed()
    {
        // The bunit context is disposed when the test ends, which tears down the rendered page.
        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<CashRegister>();
        // Setup has closed any open register, so the page first shows the empty state.
        page.WaitForAssertion(() => Assert.Contains("Nenhum caixa aberto", page.Markup), Wait);

        // The opening amount is typed the pt-BR way, with a decimal comma: 100,00 means one
        // hundred.
        await TypeAsync(page.Find(".cash-open-card input"), "100,00");
        await TypeAsync(page.Find(".cash-open-card textarea"), "Troco do dia");
        await Button(page, "Abrir caixa").ClickAsync(new());
        // This text appears only once the page has switched to the open-register view.
        page.WaitForAssertion(() => Assert.Contains("Esperado na gaveta", page.Markup), Wait);

        // A movement of zero is refused by the page before anything is sent.
        await Button(page, "Sangria").ClickAsync(new());
        // Confirming with no amount typed triggers the page's own zero check.
        await Button(page, "Confirmar").ClickAsync(new());
        Assert.Contains("Informe um valor maior que zero.", _toasts);

        // Three movements run in order: supply adds 50, withdrawal takes 20 and exit takes 5,50.
        // Each waits until its description is on the page before the next starts, so the running
        // total is settled in between.
        foreach (var (kind, amount) in new[] { ("Suprimento", "50"), ("Sangria", "20"), ("Saída", "5,50") })
        {
            await Button(page, kind).ClickAsync(new());
            await TypeAsync(page.Find(".e-dialog input"), amount);
            await TypeAsync(page.Find(".e-dialog textarea"), kind + " de teste");
            await Button(page, "Confirmar").ClickAsync(new());
            page.WaitForAssertion(() => Assert.Contains(kind + " de teste", page.Markup), Wait);
        }
        // 100 + 50 - 20 - 5,50
        page.WaitForAssertion(() => Assert.Equal("R$ " + 124.50m.ToString("N2"), page.Find(".cash-big").TextContent), Wait);

        // Opening the close dialog shows the expected amount before anything is counted.
        await Button(page, "Fechar caixa").ClickAsync(new());
        // The first three characters are cut off so that only the number is compared with 124,50.
        Assert.Equal(124.50m.ToString("N2"), page.Find(".e-dialog .cash-expected-hint b").TextContent[3..]);
        // Counting 120 against an expected 124,50 leaves 4,50 short. The toast and the difference
        // box both report that.
        await TypeAsync(page.Find(".e-dialog input"), "120");
        // The dialog may hold more than one matching button, so Last picks the final one in
        // document order.
        await page.FindAll(".e-dialog button").Last(b => b.TextContent.Trim() == "Fechar caixa").ClickAsync(new());

        // After closing, the page shows the report of the register just closed and then returns to
        // the empty state.
        page.WaitForAssertion(() => Assert.Contains("Relatório do caixa", page.Markup), Wait);
        Assert.Contains($"Caixa fechado. Falta de R$ {4.50m:N2}.", _toasts);
        Assert.Contains($"Falta R$ {4.50m:N2}", page.Find(".cash-diff").TextContent);
        page.WaitForAssertion(() => Assert.Contains("Nenhum caixa aberto", page.Markup), Wait);
    }

    [Fact]
    public async Task AutoClosedRegisterIsCountedFromTheReportAndPrinted()
    {
        var company = app.Services.GetRequiredService<ICompanyService>();
        // Opening with 40 and adding a supply of 10 makes the expected cash 50, which the count
        // dialog later starts from.
        Assert.True((await Cash.OpenAsync(new OpenCashRegisterRequest(40, "turno da noite"))).Success);
        Assert.True((await Cash.AddMovementAsync(new CashMovementRequest(CashMovementType.Supply, 10, "reforço", Guid.NewGuid()))).Success);
        // The automatic close time passes: the next look at the register finds it closed, uncounted.
        await Task.Delay(1100);
        var brazilNow = StoreRules.ToBrazil(DateTimeOffset.UtcNow);
        Assert.True((await company.UpdateCashAutoCloseAsync(new TimeOnly(brazilNow.Hour, brazilNow.Minute, brazilNow.Second))).Success);
        try
        {
            // Merely reading the current register is what applies the automatic close, so it comes
            // back empty.
            Assert.Null((await Cash.GetCurrentAsync()).Current);
        }
        finally
        {
            // Automatic close is switched off again even if the assertion above fails, so no other
            // test sees it.
            Assert.True((await company.UpdateCashAutoCloseAsync(null)).Success);
        }

        using var context = app.Render();
        IRenderedComponent<IComponent> page = context.Render<CashRegisterReport>();
        // The report lists the closing as not counted and marked automatic.
        page.WaitForAssertion(() => Assert.Contains("Sem conferência", page.Find(".pn-item").TextContent), Wait);
        Assert.Contains("automático", page.Find(".pn-item").TextContent);
        // The item's button opens the count dialog for that closing.
        await page.Find(".pn-item button").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Conferir", page.Find(".e-dialog").TextContent), Wait);
        // Counted starts at the expected cash (the box shows it the pt-BR way).
        Assert.EndsWith("50,00", page.Find(".e-dialog .cash-count input").GetAttribute("value"));

        // Counting 52 against the expected 50 gives a surplus of 2, shown in the dialog and on the
        // list item's tag.
        await TypeAsync(page.Find(".e-dialog .cash-count input"), "52");
        await TypeAsync(page.Find(".e-dialog .cash-count textarea"), "conferido de manhã");
        await Button(page, "Conferir").ClickAsync(new());
        page.WaitForAssertion(() => Assert.Contains("Caixa conferido.", _toasts), Wait);
        Assert.Contains($"Sobra R$ {2m:N2}", page.Find(".e-dialog .cash-diff").TextContent);
        Assert.Contains("Conferido por", page.Find(".e-dialog").TextContent);
        Assert.Contains($"Sobra R$ {2m:N2}", page.Find(".pn-item .pn-tag").TextContent);

        // PDF of this closing, kept by the Launcher stand-in.
        await Button(page, "PDF").ClickAsync(new());
        // The PDF text joins pages without separators, so each label runs straight into its value
        // in the assertions below.
        var text = await PdfTextAsync("fechamento-de-caixa-*.pdf");
        Assert.Contains("Fechamento de caixa", text);
        Assert.Contains("Esperado na gaveta (dinheiro)R$ 50,00", text);
        Assert.Contains("DiferençaSobra R$ 2,00", text);
        // And the period's list, from the period bar.
        await page.FindAll("button").First(b => b.TextContent.Trim() == "PDF").ClickAsync(new());
        // The period list row holds expected, counted and difference: 50, 52 and a surplus of 2.
        Assert.Contains("R$ 50,00R$ 52,00Sobra R$ 2,00", await PdfTextAsync("relatorio-de-caixa.pdf"));
    }

    /// <summary>The text of the newest PDF the app opened (the Launcher stand-in keeps it in opened/).</summary>
    internal static async Task<string> PdfTextAsync(string pattern)
    {
        // The opened folder is a sibling of the cache directory, one level up.
        var opened = Path.Combine(FileSystem.CacheDirectory, "..", "opened");
        // The loop polls every 100 ms. Once 10 seconds pass without a match, the assertion fails
        // with the pattern in its message.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!Directory.Exists(opened) || Directory.GetFiles(opened, pattern).Length == 0)
        {
            Assert.True(DateTime.UtcNow < deadline, "Nenhum PDF aberto: " + pattern);
            await Task.Delay(100);
        }
        // When several files match, the one written most recently is taken.
        var file = Directory.GetFiles(opened, pattern).OrderByDescending(File.GetLastWriteTimeUtc).First();
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(await File.ReadAllBytesAsync(file));
        // The file is deleted after reading, so a later call with the same pattern waits for a new
        // PDF.
        File.Delete(file);
        return string.Concat(pdf.GetPages().Select(p => p.Text));
    }

    [Fact]
    public async Task DrawerCountsTheCashSalesAndRefundsOfTheShift()
    {
        var payments = app.Services.GetRequiredService<IPaymentService>();
        // A product priced 8 with a random suffix, so the name is new on the shared server. Two of
        // them make an order of 16.
        var product = await Sale.ProductAsync(app.Services, "Suco " + Guid.NewGuid().ToString("N")[..6], 8);
        var order = await Sale.OrderAsync(app.Services, product, 2);

        // No register open: a payment taken in person is refused until one is.
        var refused = await payments.CreateAsync(new CreatePaymentRequest(order.Id, PaymentMethod.Cash, 16));
        Assert.Equal("Não há caixa aberto. Abra o caixa para registrar o pagamento.", refused.ErrorMessage);

        Assert.True((await Cash.OpenAsync(new OpenCashRegisterRequest(30, ""))).Success);
        // The first order is split into 10 in cash and 6 on the debit card machine.
        await Sale.PayAsync(app.Services, order, PaymentMethod.Cash, 10);
        await Sale.PayAsync(app.Services, order, PaymentMethod.DebitCardMachine, 6);
        var other = await Sale.OrderAsync(app.Services, product, 1);
        // A second order is paid 8 in cash and then refunded.
        var refunded = await Sale.PayAsync(app.Services, other, PaymentMethod.Cash, 8);
        Assert.True((await payments.RefundAsync(refunded)).Success);

        var register = (await Cash.GetCurrentAsync()).Current!;
        // Cash sales are 10 + 8 = 18, because the refunded payment still counts as a sale. Card is
        // 6, Pix 0, and the total is 24.
        Assert.Equal((18m, 6m, 0m, 24m), (register.CashSales, register.CardSales, register.PixSales, register.TotalSales));
        Assert.Equal((8m, 8m), (register.CashRefunds, register.TotalRefunds));
        // Expected cash is opening 30, plus cash sales 18, minus the cash refund 8, which gives
        // 40.
        Assert.Equal(30 + 18 - 8, register.ExpectedCash);
        // There is one sale line per payment, so the first order appears twice. The codes are
        // sorted as strings before comparing.
        Assert.Equal([order.OrderNumber.ToString(), order.OrderNumber.ToString(), other.OrderNumber.ToString()],
            register.Sales.Select(s => s.OrderCode).Order());
    }

    [Fact]
    public async Task RegisterRulesRefuseWhatTheyMust()
    {
        // No register open: a movement and a close are refused with the server's reason.
        var move = await Cash.AddMovementAsync(new CashMovementRequest(CashMovementType.Supply, 10, "x", Guid.NewGuid()));
        // Without an open register, both movements and closes are refused with the server's
        // message.
        Assert.Equal("Não há caixa aberto. Abra o caixa para movimentar.", move.ErrorMessage);
        Assert.Equal("Não há caixa aberto para fechar.", (await Cash.CloseAsync(new CloseCashRegisterRequest(1, ""))).ErrorMessage);

        Assert.True((await Cash.OpenAsync(new OpenCashRegisterRequest(30, ""))).Success);
        // Only one register may be open at a time.
        var second = await Cash.OpenAsync(new OpenCashRegisterRequest(10, ""));
        Assert.Equal("Já existe um caixa aberto. Feche-o antes de abrir outro.", second.ErrorMessage);

        // A resend with the same key is the same movement, counted once.
        var key = Guid.NewGuid();
        // Both calls use the same key, so the second returns the first movement's id. Expected
        // cash drops once: 30 − 12,5 = 17,5.
        var first = await Cash.AddMovementAsync(new CashMovementRequest(CashMovementType.Withdrawal, 12.5m, "sangria", key));
        var again = await Cash.AddMovementAsync(new CashMovementRequest(CashMovementType.Withdrawal, 12.5m, "sangria", key));
        Assert.Equal(first.Data!.Id, again.Data!.Id);
        Assert.Equal(17.5m, (await Cash.GetCurrentAsync()).Current!.ExpectedCash);

        // A negative count is refused before closing.
        Assert.Equal("O valor contado não pode ser negativo.", (await Cash.CloseAsync(new CloseCashRegisterRequest(-1, ""))).ErrorMessage);
        // Counting 20 against 17,5 gives a difference of +2,5.
        var closed = await Cash.CloseAsync(new CloseCashRegisterRequest(20, ""));
        Assert.Equal(2.5m, closed.Data!.Difference);
        // A closing that was counted when it was closed cannot be counted again.
        Assert.Equal("Este caixa já foi conferido.", (await Cash.CountAsync(closed.Data.Id, new CloseCashRegisterRequest(20, ""))).ErrorMessage);

        // With the automatic opening on, a payment taken in person opens a register by itself.
        var company = app.Services.GetRequiredService<ICompanyService>();
        // Automatic opening is on only inside the try block and is switched off in finally.
        Assert.True((await company.UpdateCashAutoOpenAsync(true)).Success);
        try
        {
            var product = await Sale.ProductAsync(app.Services, "Água " + Guid.NewGuid().ToString("N")[..6], 4);
            await Sale.PayAsync(app.Services, await Sale.OrderAsync(app.Services, product, 1), PaymentMethod.Cash, 4);
            // The register opened by the payment starts from 0, so its expected cash equals the 4
            // just paid.
            var opened = (await Cash.GetCurrentAsync()).Current!;
            Assert.Equal((true, 0m, 4m), (opened.AutoOpened, opened.InitialAmount, opened.ExpectedCash));
        }
        finally
        {
            Assert.True((await company.UpdateCashAutoOpenAsync(false)).Success);
        }
    }
}
