// Stand-in for the script Microsoft.AspNetCore.Components.WebView.Maui adds to each page it shows in
// a WebView2 (package not served here): window.external.sendMessage/receiveMessage, which
// blazor.webview.js talks through, here carried over a WebSocket to the page's WebViewManager;
// and Blazor.start() once the document is loaded when the page's blazor.webview.js tag says
// autostart="false".
namespace Microsoft.AspNetCore.Components.WebView.Maui;

internal static class BridgeScript
{
    /// <summary>Path of the WebSocket each page opens to its WebViewManager.</summary>
    public const string SocketPath = "/_bwvstub/socket";

    /// <summary>The script, in a script element, to put in a served HTML page before blazor.webview.js.</summary>
    public static readonly string Element = "<script>" + Source.Replace("%SOCKET%", SocketPath).Replace("%NAVIGATE%", BrowserWebViewManager.NavigatePrefix) + "</script>";

    private const string Source = """
(function () {
    var navigatePrefix = '%NAVIGATE%';
    var pending = [];
    var listeners = [];
    var socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host
        + '%SOCKET%?page=' + encodeURIComponent(location.href));
    socket.onopen = function () {
        pending.splice(0).forEach(function (m) { socket.send(m); });
    };
    socket.onmessage = function (e) {
        if (e.data.indexOf(navigatePrefix) === 0) {
            location.href = e.data.substring(navigatePrefix.length);
            return;
        }
        listeners.forEach(function (listener) { listener(e.data); });
    };
    socket.onclose = function () {
        console.warn('BlazorWebView: connection to the app closed.');
    };
    window.external = {
        sendMessage: function (message) {
            if (socket.readyState === WebSocket.OPEN) socket.send(message);
            else pending.push(message);
        },
        receiveMessage: function (listener) { listeners.push(listener); }
    };
    document.addEventListener('DOMContentLoaded', function () {
        var tag = document.querySelector('script[src*="blazor.webview.js"]');
        if (tag && tag.getAttribute('autostart') === 'false' && window.Blazor) window.Blazor.start();
    });
})();
""";
}
