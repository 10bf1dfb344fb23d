namespace LorriTia;

internal static class Servidor
{
    /// <summary>
    /// LORRITIA_SERVIDOR (scheme and host, such as http://127.0.0.1:5080) points an address of the app at another
    /// server, keeping its path; without it the address stays as it is.
    /// </summary>
    public static string Endereco(string url)
    {
        var servidor = Environment.GetEnvironmentVariable("LORRITIA_SERVIDOR");

        if (string.IsNullOrWhiteSpace(servidor))
        {
            return url;
        }

        return servidor.TrimEnd('/') + new Uri(url).AbsolutePath;
    }
}
