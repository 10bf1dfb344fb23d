/*
 * Follows the FCM token into the API's Dispositivos map. The token at start and each refreshed
 * token are posted with the device's details. Blank tokens are dropped with a warning, and an HTTP
 * error is logged. The last test opens a tapped notification's url in the WebView, both while the
 * activity is alive and after Back has finished it.
 */
using Android.OS;
using Firebase.Messaging;
using LorriTia.Platforms.Android.Services;

namespace LorriTia.Tests;

public class PushTests(Servidor servidor) : Inicio
{
    /// <summary>
    /// The API runs in this process through Servidor, so its map can be read directly.
    /// </summary>
    private static bool Registrado(string token) => ApiLorriTia.Dispositivos.ContainsKey(token);

    private static bool Logado(string linha) => Aparelho.Log.Contains(linha);

    [Fact]
    public void TokenDoInicioENovoTokenChegamAApiComOsDadosDoAparelho()
    {
        Iniciar();
        var token = FirebaseMessaging.Instance.Token;
        Esperar(() => Registrado(token));

        var dispositivo = ApiLorriTia.Dispositivos[token];
        Assert.Equal("android", (string?)dispositivo["plataforma"]);
        Assert.Equal(Build.Model, (string?)dispositivo["modelo"]);
        Assert.Equal(Build.VERSION.Release, (string?)dispositivo["versao_android"]);
        Assert.Equal("1.0", (string?)dispositivo["versao_app"]);

        // Dispositivos is keyed by token, so the refreshed token must appear as its own entry.
        FirebaseMessaging.Instance.NovoToken();
        Esperar(() => Registrado(FirebaseMessaging.Instance.Token));
    }

    [Fact]
    public void TokenEmBrancoNaoEEnviadoERespostaDeErroFicaNoLog()
    {
        Aparelho.Log.Clear();
        // Both paths get a blank token: the start-up callback on MainActivity and OnNewToken in
        // the service. The log must hold the cancel warning and no send lines.
        new MainActivity().OnSuccess(new Java.Lang.String(" "));
        new EsporteFirebaseMessagingService().OnNewToken("");
        Assert.Contains("W/FCM_EM: Token vazio. Cadastro cancelado.", Aparelho.Log);
        Assert.DoesNotContain(Aparelho.Log, linha => linha.Contains("Token atual") || linha.Contains("Enviando"));

        // POSTs now get 503; finally resets the flag, because the fixture is shared with later
        // tests.
        servidor.Indisponivel = true;
        try
        {
            FirebaseMessaging.Instance.NovoToken();
            Esperar(() => Logado("E/FCM_EM: Erro ao registrar. HTTP 503"));
        }
        finally
        {
            servidor.Indisponivel = false;
        }
    }

    [Fact]
    public void NotificacaoTocadaAbreSeuLinkNoWebViewComOAppAbertoOuFechado()
    {
        Iniciar();
        Esperar(() => Aparelho.Navegador!.Endereco == servidor.Raiz);

        // A message without a url leaves the WebView at the root when tapped.
        FirebaseMessaging.Instance.Entregar(new RemoteMessage(null, new Dictionary<string, string>()));
        Aparelho.TocarNotificacao();
        Assert.Equal(servidor.Raiz, Aparelho.Executar(() => Aparelho.Navegador!.Endereco));

        var link = new Dictionary<string, string> { ["url"] = servidor.Raiz + "promocao" };
        FirebaseMessaging.Instance.Entregar(new RemoteMessage(null, link));
        Navegar(Aparelho.TocarNotificacao);
        Assert.Equal(servidor.Raiz + "promocao", Aparelho.Navegador!.Endereco);

        // One Back returns to the root, and a second Back with no history finishes the activity.
        Navegar(Aparelho.Voltar);
        Aparelho.Voltar();
        Assert.True(Aparelho.Atividade!.IsFinishing);
        // The tap must bring up a new screen that loads the link directly, which leaves it no back
        // history.
        FirebaseMessaging.Instance.Entregar(new RemoteMessage(null, link));
        Aparelho.TocarNotificacao();
        Esperar(() => Aparelho.Navegador!.Endereco == servidor.Raiz + "promocao");
        Assert.False(Aparelho.Navegador!.VirtualView.CanGoBack);
    }
}
