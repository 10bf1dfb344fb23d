/*
 * Checks the update prompt against the version file that the shared Servidor publishes. A newer
 * build raises a dialog, and the answer decides whether the APK link is opened. A mandatory update
 * offers a single button, and a plain http link is refused with an alert. The API reads the file
 * on each request, so publishing right before Iniciar is enough.
 */
namespace LorriTia.Tests;

public class AtualizacaoTests(Servidor servidor) : Inicio
{
    /// <summary>
    /// Blocks until the device shows a dialog, and fails after Esperar's ten-second limit.
    /// </summary>
    private void Dialogo()
    {
        Esperar(() => Aparelho.Dialogo != null);
    }

    [Fact]
    public void AtualizacaoOpcionalAceitaAbreOApkERecusadaNaoAbreNada()
    {
        // Build 1 raises no dialog and build 2 does, so 2 is newer than the app's own build.
        servidor.Publicar(2);
        Iniciar();
        Dialogo();
        // Publicar(2) writes versao "1.2", and the message shows it.
        Assert.Contains("Nova versão: 1.2", Aparelho.Dialogo!.Message);
        Assert.Equal("Depois", Aparelho.Dialogo.Cancel);
        Aparelho.Responder(true);
        // The link is opened asynchronously after the answer, so the test waits for it.
        Esperar(() => Aparelho.Abertos.Count == 1);
        Assert.Equal("https://downloads.exemplo/app.apk", Aparelho.Abertos[0].ToString());

        // Iniciar clears Abertos, so the earlier open is not counted here.
        Iniciar();
        Dialogo();
        Aparelho.Responder(false);
        Assert.Empty(Aparelho.Executar(() => Aparelho.Abertos));
    }

    [Fact]
    public void AtualizacaoObrigatoriaTemUmBotaoEAbreOApk()
    {
        servidor.Publicar(2, obrigatoria: true);
        Iniciar();
        Dialogo();
        // A mandatory update leaves Accept null, which gives a one-button dialog; Responder(true)
        // still opens the APK.
        Assert.Null(Aparelho.Dialogo!.Accept);
        Aparelho.Responder(true);
        Esperar(() => Aparelho.Abertos.Count == 1);
    }

    [Fact]
    public void SemBuildMaisNovoNaoHaDialogoEEnderecoSemHttpsGanhaOAlerta()
    {
        servidor.Publicar(1);
        Iniciar();
        // No dialog can be awaited, so the test waits for the splash to leave and then allows the
        // check half a second.
        Esperar(() => !Visivel("SplashContainer"));
        Thread.Sleep(500);
        Assert.Null(Aparelho.Executar(() => Aparelho.Dialogo));

        servidor.Publicar(2, apkUrl: "http://downloads.exemplo/app.apk");
        Iniciar();
        Dialogo();
        Aparelho.Responder(true);
        // An http link replaces the download with this alert, and nothing is opened.
        Esperar(() => Aparelho.Dialogo?.Message == "O endereço da atualização é inválido.");
        Assert.Empty(Aparelho.Abertos);
    }
}
