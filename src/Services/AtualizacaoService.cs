/*
 * Asks an update server whether a newer app build exists and maps its JSON reply into
 * AtualizacaoResposta and AtualizacaoInfo. VerificarAsync sends the installed build number as a
 * query parameter. It accepts the reply only when it reports success and an available update and
 * its latest build is above the local one. Every failure path, including network errors, timeouts
 * and unreadable replies, ends in null, so callers cannot tell "no update" apart from "check
 * failed".
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using Microsoft.Maui.ApplicationModel;

namespace LorriTia.Services;

public static class AtualizacaoService
{
    private static readonly string ApiUrl =
        Servidor.Endereco("https://updates.example/api/app/verificar_atualizacao.php");

    /// <summary>
    /// One shared client for all checks; a request slower than 15 seconds surfaces as
    /// TaskCanceledException.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(15)
    };

    public static async Task<AtualizacaoInfo?> VerificarAsync()
    {
        try
        {
            string buildAtual = AppInfo.Current.BuildString;

            // A non-numeric build string becomes 0, so any server build of 1 or more counts as
            // newer.
            if (!int.TryParse(buildAtual, out int build))
            {
                build = 0;
            }

            string url = $"{ApiUrl}?build={build}";

            AtualizacaoResposta? resposta =
                await Http.GetFromJsonAsync<AtualizacaoResposta>(url);

            if (resposta == null ||
                !resposta.Sucesso ||
                !resposta.AtualizacaoDisponivel ||
                resposta.UltimaVersao == null)
            {
                return null;
            }

            // Guards against the server flag alone: with local build 42, a reply carrying build 42
            // returns null while 43 returns the info.
            if (resposta.UltimaVersao.Build <= build)
            {
                return null;
            }

            return resposta.UltimaVersao;
        }
        catch (HttpRequestException)
        {
            // Internet indisponível, servidor caiu ou timeout de rede.
            return null;
        }
        catch (TaskCanceledException)
        {
            // Timeout HTTP.
            return null;
        }
        catch
        {
            // Any other exception, such as a JSON parse error, is also reported as no update.
            return null;
        }
    }
}

public sealed class AtualizacaoResposta
{
    [JsonPropertyName("sucesso")]
    public bool Sucesso { get; set; }

    [JsonPropertyName("atualizacao_disponivel")]
    public bool AtualizacaoDisponivel { get; set; }

    [JsonPropertyName("versao_atual")]
    public int VersaoAtual { get; set; }

    [JsonPropertyName("ultima_versao")]
    public AtualizacaoInfo? UltimaVersao { get; set; }
}

public sealed class AtualizacaoInfo
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("build")]
    public int Build { get; set; }

    [JsonPropertyName("versao")]
    public string Versao { get; set; } = "";

    [JsonPropertyName("apk_url")]
    public string ApkUrl { get; set; } = "";

    [JsonPropertyName("obrigatoria")]
    public bool Obrigatoria { get; set; }

    [JsonPropertyName("titulo")]
    public string Titulo { get; set; } = "";

    [JsonPropertyName("changelog")]
    public string Changelog { get; set; } = "";
}
