/*
 * Drives the WebView screen through network changes, failed loads, Back presses and the start-up
 * permission request. The splash, the offline screen and the WebView are checked by name through
 * Visivel. Navigations are counted in the Navegacoes list that Iniciar hooks to the WebView, which
 * lets Navegar wait for the one an event brings.
 */
using Android.OS;
using Microsoft.Maui.Networking;

namespace LorriTia.Tests;

public class SiteTests(Servidor servidor) : Inicio
{
    private string? Endereco => Aparelho.Navegador!.Endereco;

    [Fact]
    public void SiteCarregaAtrasDoSplashQueSaiNoPrimeiroSucesso()
    {
        Iniciar();
        // Right after start the first load has not finished, so the splash still covers the page.
        Assert.True(Visivel("SplashContainer"));

        Esperar(() => !Visivel("SplashContainer"));
        Assert.Equal(servidor.Raiz, Endereco);
        Assert.True(Visivel("SiteWebView"));
        Assert.False(Visivel("ErrorContainer"));
    }

    [Fact]
    public void SemInternetMostraATelaOfflineEAVoltaRecarregaARaiz()
    {
        // With no network at start, the offline screen shows in place of the WebView.
        Iniciar(NetworkAccess.None);
        Assert.True(Visivel("ErrorContainer"));
        Assert.False(Visivel("SiteWebView"));

        // Restoring the network loads the root, which Navegar waits for.
        Navegar(() => Aparelho.Rede.NetworkAccess = NetworkAccess.Internet);
        Assert.Equal(servidor.Raiz, Endereco);
        Assert.False(Visivel("ErrorContainer"));

        Seguir(servidor.Raiz + "noticias");
        // Losing the network on a loaded page shows the offline screen at once.
        Aparelho.Rede.NetworkAccess = NetworkAccess.None;
        Assert.True(Visivel("ErrorContainer"));

        // A navigation while offline is cancelled: it never completes.
        var navegacoes = Navegacoes.Count;
        Aparelho.Seguir(servidor.Raiz + "outra");
        Assert.Equal(navegacoes, Aparelho.Executar(() => Navegacoes.Count));
        Assert.True(Visivel("ErrorContainer"));

        Navegar(() => Aparelho.Rede.NetworkAccess = NetworkAccess.Internet);
        // On reconnect the root loads, not "noticias" or the cancelled "outra".
        Assert.Equal(servidor.Raiz, Navegacoes[^1].Url);
        Assert.DoesNotContain(Navegacoes, n => n.Url.EndsWith("outra"));
        Assert.False(Visivel("ErrorContainer"));
    }

    [Fact]
    public void NavegacaoQueFalhaMostraATelaOfflineEORetryRecarrega()
    {
        Iniciar();
        Esperar(() => Endereco == servidor.Raiz);

        // The test expects nothing to answer on loopback port 1, so this navigation fails.
        Seguir("http://127.0.0.1:1/");
        Assert.Equal(WebNavigationResult.Failure, Navegacoes[^1].Resultado);
        Assert.True(Visivel("ErrorContainer"));

        // The retry reloads the root rather than the failed address.
        Navegar(Aparelho.Tocar);
        Assert.Equal((servidor.Raiz, WebNavigationResult.Success), Navegacoes[^1]);
        Assert.False(Visivel("ErrorContainer"));
    }

    [Fact]
    public void VoltarPercorreOHistoricoESemElePelaTelaOfflineFechaOApp()
    {
        Iniciar();
        Esperar(() => Endereco == servidor.Raiz);
        Seguir(servidor.Raiz + "a");

        Navegar(Aparelho.Voltar);
        Assert.Equal(servidor.Raiz, Endereco);
        Assert.False(Aparelho.Atividade!.IsFinishing);

        // With no history left, Back finishes the activity.
        Aparelho.Voltar();
        Assert.True(Aparelho.Atividade.IsFinishing);

        Iniciar();
        Esperar(() => Endereco == servidor.Raiz);
        Seguir(servidor.Raiz + "a");
        // While the offline screen shows, Back finishes the app even though the root is still in
        // history.
        Aparelho.Rede.NetworkAccess = NetworkAccess.None;
        Aparelho.Voltar();
        Assert.True(Aparelho.Atividade.IsFinishing);
    }

    [Fact]
    public void PedeANotificacaoSoQuandoNaoConcedidaEOcultaABarraDeStatus()
    {
        Aparelho.PermissoesPedidas.Clear();
        Iniciar();
        // At the Tiramisu level set for these tests, an ungranted notification permission is
        // requested exactly once.
        Assert.Equal([Android.Manifest.Permission.PostNotifications], Aparelho.PermissoesPedidas);
        Assert.True(Aparelho.Atividade!.Window!.StatusBarOculta);

        Aparelho.PermissoesPedidas.Clear();
        // A granted permission raises no request, and neither does API level 32, so both starts
        // leave the list empty; the level is then set back to Tiramisu for later tests.
        Aparelho.PermissoesConcedidas.Add(Android.Manifest.Permission.PostNotifications);
        Iniciar();
        Aparelho.PermissoesConcedidas.Clear();
        Build.VERSION.SdkInt = (BuildVersionCodes)32;
        Iniciar();
        Build.VERSION.SdkInt = BuildVersionCodes.Tiramisu;
        Assert.Empty(Aparelho.PermissoesPedidas);
    }
}
