using System.Text.Json;
using Android.Content;
using Android.Runtime;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace LorriTia.Tests;

// Hosts stubs/Api on a free loopback port and points the app at it, as LORRITIA_SERVIDOR does for the example.
public sealed class Servidor : IAsyncLifetime
{
    private WebApplication api = null!;

    public string UltimaVersao { get; } = Path.GetTempFileName();
    public string Raiz { get; private set; } = "";

    // While set, the server answers every POST with 503, as an API that is down would.
    public bool Indisponivel { get; set; }

    public async Task InitializeAsync()
    {
        Publicar(1);
        api = ApiLorriTia.Criar(["--urls", "http://127.0.0.1:0", "--UltimaVersao", UltimaVersao]);
        api.Use(async (contexto, proximo) =>
        {
            if (Indisponivel && contexto.Request.Method == "POST")
            {
                contexto.Response.StatusCode = 503;
                return;
            }

            await proximo();
        });
        await api.StartAsync();
        Raiz = api.Urls.First() + "/";
        Environment.SetEnvironmentVariable("LORRITIA_SERVIDOR", Raiz);
    }

    public void Publicar(int build, bool obrigatoria = false, string apkUrl = "https://downloads.exemplo/app.apk") =>
        File.WriteAllText(UltimaVersao, JsonSerializer.Serialize(new
        {
            id = build, build, versao = $"1.{build}", apk_url = apkUrl, obrigatoria, titulo = "", changelog = "Novidades"
        }));

    public async Task DisposeAsync() => await api.DisposeAsync();
}

[CollectionDefinition("app")]
public sealed class App : ICollectionFixture<Servidor>;

[Collection("app")]
public abstract class Inicio
{
    protected readonly List<(string Url, WebNavigationResult Resultado)> Navegacoes = new();

    // Starts the app as example/ does, on a device with a clean state and the given network.
    protected void Iniciar(NetworkAccess rede = NetworkAccess.Internet)
    {
        Aparelho.Executar(() =>
        {
            if (Aparelho.Atividade is { IsFinishing: false } anterior)
            {
                anterior.Finish();
            }

            Aparelho.Rede.NetworkAccess = rede;
            Aparelho.Abertos.Clear();
            var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            app.OnCreate();
            Aparelho.Abrir(new Intent(app, typeof(MainActivity)));
            Aparelho.Tela!.FindByName<WebView>("SiteWebView").Navigated += (_, e) => Navegacoes.Add((e.Url, e.Result));
        });
    }

    // Runs a device event and waits for the WebView navigation that it brings.
    protected void Navegar(Action evento)
    {
        var navegacoes = Aparelho.Executar(() => Navegacoes.Count);
        evento();
        Esperar(() => Navegacoes.Count > navegacoes);
    }

    protected void Seguir(string url) =>
        Navegar(() => Aparelho.Seguir(url));

    protected static bool Visivel(string nome) =>
        Aparelho.Executar(() => Aparelho.Tela!.FindByName<VisualElement>(nome).IsVisible);

    protected static void Esperar(Func<bool> condicao)
    {
        var limite = DateTime.UtcNow.AddSeconds(10);

        while (!Aparelho.Executar(condicao))
        {
            Assert.True(DateTime.UtcNow < limite, "A condição não foi atingida a tempo.");
            Thread.Sleep(20);
        }
    }
}
