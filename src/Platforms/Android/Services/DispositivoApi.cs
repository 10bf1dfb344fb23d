/*
 * Sends the device's Firebase messaging token to the server's registration endpoint as JSON, along
 * with platform, model, Android version and app version. MainActivity.OnSuccess calls it without
 * awaiting, so every failure (timeout, HTTP error or any other exception) is caught and logged
 * under the FCM_EM tag instead of thrown. A single static HttpClient serves every call.
 */
using System.Net.Http.Json;
using Android.Util;

namespace LorriTia.Platforms.Android.Services;

internal static class DispositivoApi
{
    private const string Tag = "FCM_EM";
    private static readonly string RegistrarUrl =
        Servidor.Endereco("https://galvaria.app.br/api/app/registrar_dispositivo.php");

    /// <summary>
    /// Reused across calls; the 20-second timeout applies to each request, and its expiry surfaces
    /// as TaskCanceledException below.
    /// </summary>
    private static readonly HttpClient Http = new()
    {
        Timeout = TimeSpan.FromSeconds(20)
    };

    public static async Task RegistrarAsync(string token)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            Log.Warn(Tag, "Token vazio. Cadastro cancelado.");
            return;
        }

        try
        {
            // Serialized with these property names, for example
            // {"token":"…","plataforma":"android",…}; a missing build value becomes "" instead of
            // null.
            var dados = new
            {
                token,
                plataforma = "android",
                modelo = global::Android.OS.Build.Model ?? "",
                versao_android = global::Android.OS.Build.VERSION.Release ?? "",
                versao_app = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString ?? ""
            };

            Log.Info(Tag, "Enviando dispositivo para o servidor...");

            using var resposta = await Http.PostAsJsonAsync(RegistrarUrl, dados)
                                           .ConfigureAwait(false);

            // The body is read for both outcomes so the server's reply is logged either way.
            var conteudo = await resposta.Content.ReadAsStringAsync()
                                         .ConfigureAwait(false);

            // A non-success status is only logged; this class never retries.
            if (resposta.IsSuccessStatusCode)
            {
                Log.Info(Tag, $"Dispositivo registrado. HTTP {(int)resposta.StatusCode}");
                Log.Info(Tag, "Servidor: " + conteudo);
            }
            else
            {
                Log.Error(Tag, $"Erro ao registrar. HTTP {(int)resposta.StatusCode}");
                Log.Error(Tag, "Servidor: " + conteudo);
            }
        }
        catch (TaskCanceledException)
        {
            // No cancellation token is passed, so cancellation here comes from the client's
            // 20-second timeout.
            Log.Error(Tag, "Timeout ao comunicar com registrar_dispositivo.php.");
        }
        catch (HttpRequestException ex)
        {
            Log.Error(Tag, "Erro HTTP: " + ex.Message);
        }
        catch (Exception ex)
        {
            Log.Error(Tag, $"Erro ao registrar dispositivo: {ex}");
        }
    }
}
