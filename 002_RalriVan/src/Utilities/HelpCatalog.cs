/*
 * Holds the fixed help content as ten topics, each keyed by one of the string ids below and
 * carrying a display name, a page path and an ordered list of titled steps. Callers use the id
 * constants to name a topic, and Find turns an id back into its topic. CenterRoute builds the help
 * center path, adding the id as the topico query value when one is given. The topic list is a
 * static readonly field built on first use of the class, so every caller sees the same topics in
 * the same order.
 */
namespace RalriVan.Utilities;

/// <summary>
/// Conteúdo do Fale Conosco. Usado pelo menu Ajuda (uma só tela: condensado, em abas) e pelo
/// botão de ajuda de cada página (abre direto nos passos daquele tópico, em uma janela própria).
/// </summary>
public static class HelpCatalog
{
    /// <summary>
    /// The ids are lowercase ASCII words joined by hyphens. CenterRoute appends them to the query
    /// string without any encoding, so a new id should keep that shape. For example,
    /// CenterRoute(Kitchen) yields /ajuda?topico=cozinha, while CenterRoute() and CenterRoute(null)
    /// both yield /ajuda. This id keys the Cardápio topic, which has eighteen steps, the most of
    /// any topic. It is also the only topic whose id matches its page path, /cardapio.
    /// </summary>
    public const string Menu = "cardapio";
    /// <summary>
    /// Keys the Gestor de Pedidos topic at /order-manager. The id and the path differ, so neither
    /// can be derived from the other.
    /// </summary>
    public const string OrderManager = "gestor-de-pedidos";
    /// <summary>
    /// Keys the Caixa topic at /cashregister. It is declared third but is ninth in Topics, so
    /// declaration order says nothing about list order.
    /// </summary>
    public const string CashRegister = "caixa";
    /// <summary>
    /// Keys the Configurações topic at /setting, which is the last entry in Topics.
    /// </summary>
    public const string Settings = "configuracoes";
    /// <summary>
    /// Keys the Pedidos topic at /order. Its steps describe search and filters, unlike the column
    /// board covered by OrderManager.
    /// </summary>
    public const string Orders = "pedidos";
    /// <summary>
    /// Keys the Gestão de Mesas topic, whose path is /waiter rather than anything derived from this
    /// id.
    /// </summary>
    public const string Waiter = "gestao-de-mesas";
    /// <summary>
    /// Keys the Cozinha topic at /kitchen, with five steps.
    /// </summary>
    public const string Kitchen = "cozinha";
    /// <summary>
    /// Keys the Estoque topic at /stock. Its first step sends the reader to the Operação block that
    /// the Configurações topic also describes.
    /// </summary>
    public const string Stock = "estoque";
    /// <summary>
    /// Keys the Relatórios topic at /report. The Caixa topic's last step points to its Relatório de
    /// caixa section.
    /// </summary>
    public const string Reports = "relatorios";
    /// <summary>
    /// Keys the Clientes topic at /customer, with five steps.
    /// </summary>
    public const string Customers = "clientes";

    /// <summary>
    /// The order of entries here, not the order of the constants, is the order Find scans and the
    /// order anyone enumerating Topics gets. Find stops at the first matching id, so a duplicate id
    /// would make the later topic unreachable. Each step array is kept in reading order. The step
    /// texts name tabs, buttons and sections literally, including cross-references such as
    /// Configurações › Operação, and nothing here checks them against the screens. The Caixa step
    /// on the expected drawer spells out its formula: a 100 float, 250 in cash sales, a 50 supply,
    /// an 80 withdrawal and a 20 expense give 300.
    /// </summary>
    public static readonly IReadOnlyList<HelpTopic> Topics =
    [
        new(Menu, "Cardápio", "/cardapio", new[]
        {
            new HelpStep("Crie as categorias", "Na aba Produtos, toque em Nova categoria e dê um nome, como Lanches ou Bebidas."),
            new HelpStep("Cadastre os produtos", "Em cada categoria, toque em + Produto. Informe nome, preço, foto e descrição."),
            new HelpStep("Ajuste preço e estoque na lista", "Altere o preço ou o estoque direto no cartão do produto e confirme com Enter. Em Estoque, toque em Controlar para começar a contar."),
            new HelpStep("Escolha onde cada produto é vendido", "No cadastro do produto, em Onde vende, ligue ou desligue Balcão, Mesa, Delivery, iFood e 99Food. A lista mostra só os canais em que ele é vendido."),
            new HelpStep("Acabou por hoje", "Toque em Esgotou hoje no produto. Ele sai do cardápio, do iFood e da 99 e volta sozinho no dia seguinte. Voltar a vender desfaz na hora."),
            new HelpStep("Reajuste uma categoria inteira", "Toque em % no cabeçalho da categoria, escolha Aumentar ou Diminuir, em % ou R$, e aplique em todos os produtos dela."),
            new HelpStep("Margem no iFood e na 99", "Toque no preço do iFood ou da 99 embaixo do preço do produto para mudar a margem só dele. No % da categoria, escolha iFood ou 99Food para dar uma margem à categoria inteira."),
            new HelpStep("Destaques do cardápio", "Toque na estrela do produto para pô-lo nos Destaques, no topo do cardápio."),
            new HelpStep("Pause sem apagar", "A chave do produto ou da categoria tira do cardápio sem perder o cadastro. Ligue de novo quando voltar a vender."),
            new HelpStep("Monte os complementos", "Na aba Complementos, crie um grupo (ex.: Adicionais) e os complementos dele com o preço adicional. Depois vincule o grupo no cadastro do produto."),
            new HelpStep("Crie promoções", "Em Marketing > Promoções, toque em Nova promoção, escolha os produtos ou categorias, o desconto, os dias e os canais."),
            new HelpStep("Crie cupons de desconto", "Em Marketing > Cupons, toque em Novo cupom, escolha o código (ex.: BEMVINDO10), o desconto em % ou R$ ou frete grátis, o pedido mínimo, a validade e o limite de usos."),
            new HelpStep("Divulgue o cupom", "Toque em Compartilhar no cupom para mandar o link do cardápio com o cupom já aplicado. O cliente também pode digitar o código no carrinho."),
            new HelpStep("Onde o cupom vale", "Só nos pedidos de entrega e retirada feitos pelo cardápio online. Não vale na mesa, no balcão, no iFood e na 99."),
            new HelpStep("Pause ou acompanhe", "A chave pausa o cupom sem apagar. Cada cupom mostra quantas vezes já foi usado; pedidos cancelados não contam."),
            new HelpStep("Deixe com a cara da loja", "Na aba Aparência, envie a logo e a foto de capa (arraste a foto e use o zoom para mostrar a melhor parte), escolha a cor principal e cadastre os banners que aparecem no topo do cardápio."),
            new HelpStep("Organize o cardápio", "Na aba Aparência, use as setas para pôr as categorias na ordem que quiser (vale também no iFood e na 99) e escolha se os produtos aparecem por nome, menor ou maior preço. O aviso aparece em destaque no topo do cardápio; apague o texto para tirar."),
            new HelpStep("Divulgue", "No botão Cardápio online: Ver cardápio para conferir como o cliente vê, Compartilhar link para mandar no WhatsApp ou nas redes e QR Code para imprimir e deixar no balcão."),
        }),
        new(OrderManager, "Gestor de Pedidos", "/order-manager", new[]
        {
            new HelpStep("Acompanhe os pedidos do dia", "Cada coluna é uma etapa: Pendente, Em preparação, Pronto, Saiu p/ entrega, Entregue e Finalizado."),
            new HelpStep("Aceite ou recuse", "Pedidos novos chegam em Pendente com os botões Aceitar e Recusar."),
            new HelpStep("Avance o pedido", "O botão verde do cartão leva o pedido para a próxima etapa. No próprio cartão você também registra o pagamento, valida o código do entregador, chama o entregador, imprime, edita, cancela e manda o link no WhatsApp."),
            new HelpStep("Detalhes e arrasto", "Toque no olho do cartão, ou duas vezes no cartão, para ver os detalhes. Para levar o pedido a outra coluna, segure o cartão até ele destacar e arraste."),
            new HelpStep("Lance um pedido", "Toque em Novo pedido para vender no balcão, na mesa ou para entrega."),
            new HelpStep("Filtre por origem", "Use Mesa, Balcão, Delivery, iFood e 99Food para ver só um tipo de pedido. Encerrados hoje mostra os finalizados e cancelados."),
            new HelpStep("Aceitar automaticamente", "Ligado, os pedidos novos já entram aceitos, sem precisar tocar em Aceitar."),
            new HelpStep("Fechado hoje", "Ligue quando a loja não for abrir hoje. O cardápio online aparece como fechado até você desligar."),
        }),
        new(Orders, "Pedidos", "/order", new[]
        {
            new HelpStep("Encontre qualquer pedido", "Busque pelo nome ou telefone do cliente ou pelo número da comanda."),
            new HelpStep("Filtre a lista", "Combine Status, Origem, Pagamento e o período De/Até. Limpar volta tudo ao normal."),
            new HelpStep("Lance um pedido", "Toque em Novo Pedido para vender no balcão, na mesa ou para entrega."),
            new HelpStep("Aja em cada pedido", "No cartão do pedido você vê os detalhes, imprime, edita, muda o status e registra o pagamento."),
        }),
        new(Waiter, "Gestão de Mesas", "/waiter", new[]
        {
            new HelpStep("Veja o salão", "Cada quadro é uma mesa: livre, ocupada ou reservada, com o tempo do pedido, o total e se já está pago."),
            new HelpStep("Abra uma comanda", "Toque numa mesa livre para lançar o pedido dela."),
            new HelpStep("Acompanhe a mesa", "Edite o pedido e registre o pagamento direto no quadro da mesa. Toque na mesa para ver detalhes ou alterar o status."),
            new HelpStep("Atenda os avisos", "A mesa pisca com Chamando o garçom quando o cliente chama pelo cardápio e com Pedido pronto quando a cozinha termina."),
            new HelpStep("Confira os produtos sem cozinha", "Verificar produtos mostra os itens que não passam pela cozinha, como bebidas, para você entregar."),
        }),
        new(Kitchen, "Cozinha", "/kitchen", new[]
        {
            new HelpStep("Veja o que preparar", "Cada cartão é um pedido com os itens que vão para a cozinha, o local (mesa, balcão ou entrega) e há quanto tempo chegou."),
            new HelpStep("Leia os destaques", "Complementos importantes e observações aparecem em destaque embaixo de cada item."),
            new HelpStep("Marque como pronto", "Toque em Pronto quando terminar. Os itens saem da tela e o salão é avisado."),
            new HelpStep("Itens novos na mesma comanda", "Se a mesa pedir mais, os itens novos voltam a aparecer aqui, mesmo que o pedido já tenha sido entregue."),
            new HelpStep("Ajuste um item", "Toque no olho do cartão, ou duas vezes no cartão, para ver os detalhes e diminuir ou remover um item."),
        }),
        new(Stock, "Estoque", "/stock", new[]
        {
            new HelpStep("Escolha como o estoque funciona", "Em Configurações › Operação: Desligado, Só avisar (baixa nas vendas e avisa) ou Bloquear venda (não deixa vender sem insumo)."),
            new HelpStep("Cadastre os insumos", "Toque em Novo insumo e informe unidade, estoque mínimo e custo."),
            new HelpStep("Monte a ficha técnica", "No cadastro do produto ou do complemento, diga quanto de cada insumo é usado. As vendas dão baixa sozinhas."),
            new HelpStep("Registre entradas e perdas", "Use Entrada quando comprar e Perda quando estragar ou jogar fora."),
            new HelpStep("Faça a contagem", "Digite o saldo contado direto no cartão do insumo e confirme com Enter. A diferença vira um ajuste."),
            new HelpStep("Fique de olho no mínimo", "Os filtros Estoque baixo e Zerados mostram o que comprar. Movimentações mostra o histórico de tudo."),
        }),
        new(Reports, "Relatórios", "/report", new[]
        {
            new HelpStep("Escolha o período", "Use Hoje, 7 dias, Este mês ou Mês passado, ou escolha as datas De/Até e toque em Filtrar."),
            new HelpStep("Resumo de vendas", "Faturamento comparado ao período anterior, vendas por dia e por hora, formas de pagamento, origem, atendentes, mais vendidos e promoções."),
            new HelpStep("Relatório de caixa", "Cada caixa fechado com vendas, esperado, contado e se sobrou ou faltou."),
            new HelpStep("Carrinhos", "Carrinhos do cardápio online que viraram pedido ou foram abandonados."),
            new HelpStep("Estoque", "Valor em estoque, custo do consumo, perdas e o que está abaixo do mínimo."),
            new HelpStep("Pagamentos", "Todos os pagamentos com status. Cancele os pendentes e estorne os aprovados."),
            new HelpStep("Leve para fora", "O botão PDF gera o relatório do período para imprimir ou enviar."),
        }),
        new(Customers, "Clientes", "/customer", new[]
        {
            new HelpStep("Conheça seus clientes", "Cada cliente mostra o último pedido, quantos pedidos fez, quanto gastou, o aniversário e o endereço salvo. Contam os pedidos do cardápio, balcão, WhatsApp e mesa que não foram cancelados."),
            new HelpStep("Chame de volta quem sumiu", "Toque em Sumidos e escolha há quantos dias o cliente não pede."),
            new HelpStep("Aniversariantes do mês", "O cliente informa o aniversário uma vez ao pedir pelo cardápio. Você também pode preencher em Editar."),
            new HelpStep("Mande uma mensagem", "Toque no botão de enviar do cliente, ajuste o texto, escolha um cupom se quiser e toque em Enviar no WhatsApp. O link do cardápio vai junto, com o cupom já aplicado."),
            new HelpStep("iFood e 99Food", "Clientes que só pediram pelo iFood ou pela 99 não aparecem: os dados são das plataformas."),
        }),
        new(CashRegister, "Caixa", "/cashregister", new[]
        {
            new HelpStep("Abra o caixa", "Informe o fundo de troco (o dinheiro que já está na gaveta) e toque em Abrir caixa."),
            new HelpStep("Venda normalmente", "Os pagamentos dos pedidos entram sozinhos no caixa, separados em dinheiro, cartão e PIX."),
            new HelpStep("Pix pela chave da loja", "Cadastre a chave em Integrações → Pagamentos. Ao cobrar, toque em PIX (chave): o QR já vem com o valor, e você pode mandar no WhatsApp ou copiar. Confira no app do banco e toque em Recebi o Pix."),
            new HelpStep("Registre o que entra e sai da gaveta", "Suprimento é dinheiro colocado, Sangria é dinheiro retirado e Saída é uma despesa paga com o dinheiro do caixa."),
            new HelpStep("Confira o esperado", "Esperado na gaveta mostra quanto dinheiro deve haver agora: fundo + vendas em dinheiro + suprimentos − sangrias − saídas."),
            new HelpStep("Feche o caixa", "Conte o dinheiro, toque em Fechar caixa e informe o valor contado. O sistema mostra se sobrou ou faltou."),
            new HelpStep("Consulte depois", "Os caixas fechados ficam em Relatórios › Relatório de caixa, com PDF de cada fechamento."),
        }),
        new(Settings, "Configurações", "/setting", new[]
        {
            new HelpStep("Loja", "Nome, telefone e endereço que aparecem no cardápio e nos pedidos."),
            new HelpStep("Funcionamento", "Dias e horários em que a loja recebe pedidos pelo cardápio online."),
            new HelpStep("Entregas", "Ligue as entregas, defina taxa, pedido mínimo, tempo estimado, frete grátis e as formas de pagamento na entrega."),
            new HelpStep("Operação", "Controle de estoque e impressoras: escolha o que cada impressora imprime automaticamente."),
            new HelpStep("Salve cada parte", "Cada bloco tem o próprio botão Salvar. Altere e salve antes de trocar de aba."),
        }),
    ];

    /// <summary>
    /// Uses case-sensitive ordinal equality and a linear scan of the ten topics. An unknown id, a
    /// null id or a differently cased id such as Caixa all return null, so callers must handle a
    /// missing topic.
    /// </summary>
    public static HelpTopic? Find(string id) => Topics.FirstOrDefault(t => t.Id == id);

    /// <summary>Rota da central; com <paramref name="id"/>, abre direto naquele tópico.</summary>
    public static string CenterRoute(string? id = null)
        => id is null ? "/ajuda" : "/ajuda?topico=" + id;
}
