// Funções chamadas pelo app através do IJSRuntime. JavaScript puro, sem bibliotecas.

// Tema claro/escuro: gravado no localStorage (mesma chave da preferência nativa) e aplicado no
// atributo data-theme do documento, que o app.css lê.
window.degustTheme = (function () {
    var key = 'degust-theme';

    function stored() {
        return localStorage.getItem(key) === 'dark' ? 'dark' : 'light';
    }

    function apply(theme) {
        document.documentElement.setAttribute('data-theme', theme);
    }

    apply(stored());

    return {
        get: function () {
            return stored();
        },
        toggle: function () {
            var theme = stored() === 'dark' ? 'light' : 'dark';
            localStorage.setItem(key, theme);
            apply(theme);
            return theme;
        }
    };
})();

// Board do gestor de pedidos: arrastar um card (.om-card[data-order-id]) para outra coluna
// (section.om-col[data-status]) chama OnCardDropped(id, status); duplo clique/toque chama
// OnCardDoubleTap(id). Chamado a cada render: os eventos ficam no board (delegação) e são ligados
// uma vez por elemento; o DOM não é mexido, o Blazor redesenha o board depois da mudança.
window.degustKanban = {
    init: function (boardId, dotnetRef) {
        var board = document.getElementById(boardId);
        if (!board) return;

        board.querySelectorAll('.om-card').forEach(function (card) {
            card.draggable = true;
        });

        board._degustRef = dotnetRef;
        if (board._degustKanban) return;
        board._degustKanban = true;

        var dragged = null;

        function clearOver() {
            board.querySelectorAll('.om-col-over').forEach(function (col) {
                col.classList.remove('om-col-over');
            });
        }

        board.addEventListener('dragstart', function (e) {
            var card = e.target.closest && e.target.closest('.om-card');
            if (!card) return;
            dragged = card;
            card.classList.add('om-dragging');
            e.dataTransfer.effectAllowed = 'move';
            e.dataTransfer.setData('text/plain', card.dataset.orderId || '');
        });

        board.addEventListener('dragend', function () {
            if (dragged) dragged.classList.remove('om-dragging');
            dragged = null;
            clearOver();
        });

        board.addEventListener('dragover', function (e) {
            var col = dragged && e.target.closest('.om-col');
            if (!col) return;
            e.preventDefault();
            e.dataTransfer.dropEffect = 'move';
            if (!col.classList.contains('om-col-over')) {
                clearOver();
                col.classList.add('om-col-over');
            }
        });

        board.addEventListener('drop', function (e) {
            var col = dragged && e.target.closest('.om-col');
            if (!col) return;
            e.preventDefault();
            var card = dragged;
            var from = card.closest('.om-col');
            card.classList.remove('om-dragging');
            dragged = null;
            clearOver();
            if (from === col || !card.dataset.orderId) return;
            board._degustRef.invokeMethodAsync('OnCardDropped', card.dataset.orderId, col.dataset.status);
        });

        board.addEventListener('dblclick', function (e) {
            var card = e.target.closest('.om-card');
            if (!card || !card.dataset.orderId) return;
            board._degustRef.invokeMethodAsync('OnCardDoubleTap', card.dataset.orderId);
        });
    }
};

// Tela de uma coluna só: a mesma largura que o app.css usa para mostrar uma coluna do board.
window.degustSingleColumn = (function () {
    var query = window.matchMedia('(max-width: 760px)');
    var current = null;

    query.addEventListener('change', function (e) {
        if (current) current.invokeMethodAsync('OnSingleColumnChanged', e.matches);
    });

    return {
        attach: function (dotnetRef) {
            current = dotnetRef;
            return query.matches;
        }
    };
})();

// Barra de chips com rolagem horizontal arrastando com o mouse; o clique que encerra um arraste
// não seleciona o chip.
window.degustDragScroll = {
    attach: function (element) {
        if (!element || element._degustDragScroll) return;
        element._degustDragScroll = true;

        var startX = 0, startScroll = 0, down = false, moved = false;

        element.addEventListener('pointerdown', function (e) {
            if (e.pointerType !== 'mouse' || e.button !== 0) return;
            down = true;
            moved = false;
            startX = e.clientX;
            startScroll = element.scrollLeft;
        });

        element.addEventListener('pointermove', function (e) {
            if (!down) return;
            var dx = e.clientX - startX;
            if (!moved && Math.abs(dx) > 5) {
                moved = true;
                element.setPointerCapture(e.pointerId);
            }
            if (moved) element.scrollLeft = startScroll - dx;
        });

        function end() {
            down = false;
        }
        element.addEventListener('pointerup', end);
        element.addEventListener('pointercancel', end);

        element.addEventListener('click', function (e) {
            if (!moved) return;
            moved = false;
            e.preventDefault();
            e.stopPropagation();
        }, true);
    }
};

// Lista ordenável (ol > li) arrastando pela alça [data-sort-handle]. Ao soltar chama
// method(from, to), com `to` = posição final depois de retirar o item. A ordem do DOM fica com o
// Blazor (linhas com @key).
window.degustSortable = {
    attach: function (list, dotnetRef, method) {
        if (!list) return;
        list._degustRef = dotnetRef;
        list._degustMethod = method;
        if (list._degustSortable) return;
        list._degustSortable = true;

        var row = null, from = -1, startY = 0;

        function rows() {
            return Array.prototype.filter.call(list.children, function (el) { return el.tagName === 'LI'; });
        }

        function target(y) {
            var to = 0;
            rows().forEach(function (el) {
                if (el === row) return;
                var r = el.getBoundingClientRect();
                if (y > r.top + r.height / 2) to++;
            });
            return to;
        }

        list.addEventListener('pointerdown', function (e) {
            var handle = e.target.closest('[data-sort-handle]');
            if (!handle || !list.contains(handle)) return;
            row = handle.closest('li');
            from = rows().indexOf(row);
            if (from < 0) { row = null; return; }
            e.preventDefault();
            startY = e.clientY;
            row.classList.add('sort-dragging');
            list.setPointerCapture(e.pointerId);
        });

        list.addEventListener('pointermove', function (e) {
            if (!row) return;
            row.style.transform = 'translateY(' + (e.clientY - startY) + 'px)';
        });

        function finish(e, cancelled) {
            if (!row) return;
            var to = cancelled ? from : target(e.clientY);
            row.style.transform = '';
            row.classList.remove('sort-dragging');
            row = null;
            if (to !== from) list._degustRef.invokeMethodAsync(list._degustMethod, from, to);
        }

        list.addEventListener('pointerup', function (e) { finish(e, false); });
        list.addEventListener('pointercancel', function (e) { finish(e, true); });
    }
};

// Capa do cardápio: arrastar o quadro [data-cover-drag] move o foco (0..100 %) da imagem
// [data-cover-img]; ao soltar chama method(x, y). Eventos delegados da raiz, porque o quadro só
// existe quando há imagem. Arrastes que começam nos botões [data-cover-action] são ignorados.
window.degustCoverFocus = {
    attach: function (root, dotnetRef, method) {
        if (!root || root._degustCoverFocus) return;
        root._degustCoverFocus = true;

        var frame = null, img = null, startX = 0, startY = 0, fromX = 50, fromY = 50, zoom = 1, x = 50, y = 50;

        function clamp(v) {
            return Math.round(Math.min(100, Math.max(0, v)) * 100) / 100;
        }

        root.addEventListener('pointerdown', function (e) {
            if (e.target.closest('[data-cover-action]')) return;
            var f = e.target.closest('[data-cover-drag]');
            if (!f || !root.contains(f)) return;
            frame = f;
            img = frame.querySelector('img[data-cover-img]');
            fromX = x = parseFloat(frame.dataset.x) || 0;
            fromY = y = parseFloat(frame.dataset.y) || 0;
            zoom = parseFloat(frame.dataset.zoom) || 1;
            startX = e.clientX;
            startY = e.clientY;
            e.preventDefault();
            frame.setPointerCapture(e.pointerId);
        });

        root.addEventListener('pointermove', function (e) {
            if (!frame) return;
            var r = frame.getBoundingClientRect();
            // Arrastar a imagem para a direita mostra mais do lado esquerdo: o foco diminui.
            x = clamp(fromX - (e.clientX - startX) * 100 / (r.width * zoom));
            y = clamp(fromY - (e.clientY - startY) * 100 / (r.height * zoom));
            if (img) {
                var focus = x + '% ' + y + '%';
                img.style.objectPosition = focus;
                img.style.transformOrigin = focus;
            }
        });

        function end() {
            if (!frame) return;
            frame = null;
            if (x !== fromX || y !== fromY) dotnetRef.invokeMethodAsync(method, x, y);
        }

        root.addEventListener('pointerup', end);
        root.addEventListener('pointercancel', end);
    }
};

// Puxar para atualizar (toque): com a tela no topo, puxar o elemento para baixo e soltar chama
// OnPullRefresh.
window.degustPull = {
    register: function (id, dotnetRef) {
        var el = document.getElementById(id);
        if (!el) return;
        el._degustRef = dotnetRef;
        if (el._degustPull) return;
        el._degustPull = true;

        var startY = null, dist = 0, busy = false;

        function atTop() {
            var node = el;
            while (node) {
                if (node.scrollTop > 0) return false;
                node = node.parentElement;
            }
            return window.scrollY <= 0;
        }

        el.addEventListener('touchstart', function (e) {
            startY = !busy && e.touches.length === 1 && atTop() ? e.touches[0].clientY : null;
            dist = 0;
        }, { passive: true });

        el.addEventListener('touchmove', function (e) {
            if (startY === null) return;
            dist = Math.max(0, e.touches[0].clientY - startY);
            el.style.transform = dist ? 'translateY(' + Math.min(dist / 2, 60) + 'px)' : '';
        }, { passive: true });

        el.addEventListener('touchend', function () {
            if (startY === null) return;
            startY = null;
            el.style.transform = '';
            if (dist < 80) return;
            busy = true;
            el._degustRef.invokeMethodAsync('OnPullRefresh').finally(function () { busy = false; });
        });
    }
};

// Atalho Ctrl+K (Cmd+K) abre a busca rápida.
window.degustHotkeys = (function () {
    var current = null;

    function onKey(e) {
        if (current && (e.ctrlKey || e.metaKey) && !e.altKey && e.key && e.key.toLowerCase() === 'k') {
            e.preventDefault();
            current.invokeMethodAsync('OpenFromShortcut');
        }
    }

    return {
        attach: function (dotnetRef) {
            current = dotnetRef;
            document.removeEventListener('keydown', onKey);
            document.addEventListener('keydown', onKey);
        },
        detach: function () {
            current = null;
            document.removeEventListener('keydown', onKey);
        }
    };
})();

// Alerta sonoro (novo pedido, garçom chamado...): dois bipes gerados com WebAudio.
window.degustSound = (function () {
    var context = null;

    function beep(at, frequency) {
        var osc = context.createOscillator();
        var gain = context.createGain();
        osc.type = 'sine';
        osc.frequency.value = frequency;
        gain.gain.setValueAtTime(0.0001, at);
        gain.gain.exponentialRampToValueAtTime(0.3, at + 0.02);
        gain.gain.exponentialRampToValueAtTime(0.0001, at + 0.25);
        osc.connect(gain);
        gain.connect(context.destination);
        osc.start(at);
        osc.stop(at + 0.3);
    }

    return {
        waiterCall: function () {
            var AudioContext = window.AudioContext || window.webkitAudioContext;
            if (!AudioContext) return;
            context = context || new AudioContext();
            if (context.state === 'suspended') context.resume();
            var now = context.currentTime;
            beep(now, 880);
            beep(now + 0.3, 1175);
        }
    };
})();

// Impressão do QR pelo navegador (sem impressora salva): só a área .qr-print-area vai para o
// papel. Uma cópia dela fica num contêiner próprio, visível só na impressão (ver @media print no
// app.css).
window.printQrArea = function () {
    var old = document.getElementById('qr-print-host');
    if (old) old.parentNode.removeChild(old);

    var areas = document.querySelectorAll('.qr-print-area');
    if (!areas.length) return;

    var host = document.createElement('div');
    host.id = 'qr-print-host';
    host.appendChild(areas[areas.length - 1].cloneNode(true));
    document.body.appendChild(host);

    window.addEventListener('afterprint', function cleanup() {
        window.removeEventListener('afterprint', cleanup);
        if (host.parentNode) host.parentNode.removeChild(host);
    });
    window.print();
};
