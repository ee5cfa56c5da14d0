using Microsoft.Extensions.Logging;

namespace RalriVan.Services.Diagnostics;

/// <summary>Provedor de log que grava as mensagens no <see cref="FileLog"/>.</summary>
public sealed class FileLogProvider : ILoggerProvider
{
    /// <summary>Categorias do próprio aplicativo são registradas a partir de Information; as demais, a partir de Warning.</summary>
    private const string AppCategoryPrefix = "RalriVan";

    /// <summary>
    /// A new logger is created for each category, and all of them write through the shared FileLog.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName);

    public void Dispose()
    {
        // Nada a soltar: cada mensagem é gravada na hora que acontece.
    }

    private sealed class FileLogger(string category) : ILogger
    {
        /// <summary>
        /// Ordinal prefix test: "RalriVan.Services.X" logs from Information up, while framework
        /// categories such as "Microsoft.AspNetCore" only log from Warning up.
        /// </summary>
        private readonly LogLevel minimum =
            category.StartsWith(AppCategoryPrefix, StringComparison.Ordinal) ? LogLevel.Information : LogLevel.Warning;

        /// <summary>
        /// The file keeps only the last segment of the category:
        /// "RalriVan.Services.Courier.CourierService" becomes "CourierService". A category with no
        /// dot is kept whole.
        /// </summary>
        private readonly string source = category[(category.LastIndexOf('.') + 1)..];

        /// <summary>
        /// Scopes are not supported, so their state never reaches the file.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel)
            => logLevel is not LogLevel.None && logLevel >= minimum;

        /// <summary>Grava a mensagem no log do aparelho quando o nível está habilitado.</summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            var text = new System.Text.StringBuilder()
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                .Append(' ')
                .Append(LevelText(logLevel))
                .Append(' ')
                .Append(source)
                .Append(": ")
                .AppendLine(formatter(state, exception));

            if (exception is not null)
                text.AppendLine(exception.ToString());

            FileLog.Append(text.ToString());
        }

        /// <summary>
        /// Trace, Debug and Information all map to [INFO], though only app categories reach
        /// Information.
        /// </summary>
        private static string LevelText(LogLevel level) => level switch
        {
            LogLevel.Critical => "[FALHA]",
            LogLevel.Error => "[ERRO]",
            LogLevel.Warning => "[AVISO]",
            _ => "[INFO]",
        };
    }
}
