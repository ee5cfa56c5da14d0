namespace RalriVan.Services.Diagnostics;

/// <summary>Registro em arquivo do que acontece no app — o que o usuário envia quando algo dá errado.</summary>
public static class FileLog
{
    /// <summary>O que cada arquivo de log começa: o resto do nome é o dia.</summary>
    private const string FilePrefix = "ralrivan-";

    private const string FileExtension = ".txt";

    /// <summary>Dias de log guardados no aparelho: o que passar disso é apagado.</summary>
    private const int RetentionDays = 7;

    /// <summary>Pasta de logs dentro dos dados do aplicativo.</summary>
    private static string Folder => Path.Combine(FileSystem.AppDataDirectory, "logs");

    /// <summary>Anota uma linha no log de hoje.</summary>
    /// <param name="text">O que acabou de acontecer, com tudo que pode explicar depois.</param>
    public static void Append(string text)
    {
        // Gate serializes Append, DeleteExpired and Export, so an export never reads a file while
        // it is half written or being deleted.
        lock (Gate)
        {
            try
            {
                Directory.CreateDirectory(Folder);
                // The file name carries the local date, so a new file starts at local midnight and
                // Files() sorts by name in day order.
                var path = Path.Combine(Folder, $"{FilePrefix}{DateTime.Now:yyyy-MM-dd}{FileExtension}");

                // Arquivo do dia acima do limite: não grava mais nada nele.
                var current = new FileInfo(path);
                // The size check runs before the write, so one write can take the file past
                // MaxFileBytes; after that, every line for the rest of the day is dropped.
                if (current.Exists && current.Length > MaxFileBytes)
                    return;

                File.AppendAllText(path, text);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // O log nunca pode ser a coisa que trava o atendimento: de qualquer defeito dele, segue a vida.
            }
        }
    }

    /// <summary>Apaga os arquivos que passaram dos 7 dias guardados no aparelho.</summary>
    public static void DeleteExpired()
    {
        lock (Gate)
        {
            try
            {
                // The cutoff is local midnight minus RetentionDays and is compared with the last
                // write time. A file last written eight days ago is deleted, while one written
                // exactly at the cutoff is kept.
                var limit = DateTime.Now.Date.AddDays(-RetentionDays);
                // The first file that fails stops the loop, so files later in name order also wait
                // for the next cleanup.
                foreach (var file in Files().Where(f => f.LastWriteTime < limit))
                    file.Delete();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Arquivo que não pôde ser apagado fica para a próxima limpeza.
            }
        }
    }

    /// <summary>Monta o arquivo para mandar pra fora.</summary>
    /// <param name="header">O que vai no começo: versão, aparelho, horário.</param>
    /// <param name="destination">Onde escrever.</param>
    /// <returns>Esse mesmo caminho, para quem escreveu poder encontrar depois.</returns>
    public static string Export(string header, string destination)
    {
        lock (Gate)
        {
            // The header comes first, followed by the files oldest to newest.
            var log = new System.Text.StringBuilder(header);
            var files = Files().ToList();

            // Sem arquivos, o texto ainda diz que não há nada registrado.
            if (files.Count == 0)
                log.AppendLine("Nenhum erro registrado.");

            foreach (var file in files)
                log.Append(File.ReadAllText(file.FullName));

            // No exception is caught here, so a failed read or write reaches the caller;
            // LogShareService turns it into a toast.
            File.WriteAllText(destination, log.ToString());
            return destination;
        }
    }

    /// <summary>Os arquivos de log existentes, em ordem de nome (um por dia).</summary>
    private static IEnumerable<FileInfo> Files()
    {
        var dir = new DirectoryInfo(Folder);
        // A missing folder returns an empty set instead of throwing, so Export still writes a file
        // holding only the header.
        return dir.Exists ? dir.GetFiles($"{FilePrefix}*{FileExtension}").OrderBy(f => f.Name) : [];
    }

    /// <summary>Tamanho máximo do arquivo do dia; acima disso as linhas novas são descartadas.</summary>
    private const long MaxFileBytes = 2 * 1024 * 1024;

    /// <summary>Trava que serializa escrita, limpeza e exportação do log entre threads.</summary>
    private static readonly Lock Gate = new();
}
