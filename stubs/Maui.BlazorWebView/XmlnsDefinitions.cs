// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui (package not served here): puts
// BlazorWebView and RootComponent in MAUI's default XAML namespace, where MainPage.xaml uses them
// without a prefix.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
