// Stand-in for MAUI's Android host classes: builds the app, installs the device's services and hosts the window.
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;

namespace Microsoft.Maui;

public abstract class MauiApplication : Context, IPlatformApplication
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
    {
    }

    public static MauiApplication Current { get; private set; } = null!;
    public IServiceProvider Services { get; private set; } = null!;
    public IApplication Application { get; private set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    // Runs on the device's main thread, so the app's dispatcher is that thread's.
    public virtual void OnCreate()
    {
        DispatcherProvider.SetCurrent(Aparelho.Despachantes);
        Services = CreateMauiApp().Services;
        Current = this;
        IPlatformApplication.Current = this;

        // MAUI's Android build installs these device implementations; their setters are internal.
        Instalar(typeof(Connectivity), "SetCurrent", Aparelho.Rede);
        Instalar(typeof(AppInfo), "SetCurrent", new InfoDoApp());
        Instalar(typeof(Launcher), "SetDefault", new Lancador());

        Application = Services.GetRequiredService<IApplication>();
    }

    private static void Instalar(Type fachada, string metodo, object implementacao) =>
        fachada.GetMethod(metodo, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementacao]);

    private sealed class InfoDoApp : IAppInfo
    {
        /// <summary>
        /// The manifest is read from the output folder when InfoDoApp is built in OnCreate, so a
        /// missing file makes OnCreate throw; MAUI reads the installed package instead.
        /// </summary>
        private readonly XElement manifesto =
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "Platforms", "Android", "AndroidManifest.xml"));

        private string Atributo(XElement elemento, string nome) =>
            (string?)elemento.Attribute(XName.Get(nome, "http://schemas.android.com/apk/res/android")) ?? "";

        public string PackageName => (string?)manifesto.Attribute("package") ?? "";
        public string Name => Atributo(manifesto.Element("application")!, "label");
        public string VersionString => Atributo(manifesto, "versionName");
        public Version Version => Version.Parse(VersionString);
        public string BuildString => Atributo(manifesto, "versionCode");
        /// <summary>
        /// Theme and layout direction are fixed here, unlike MAUI, which reads them from the
        /// device's settings.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() => Aparelho.Mostrar("abre as configurações do app");
    }

    private sealed class Lancador : ILauncher
    {
        /// <summary>
        /// Every address counts as openable and file requests are never opened, unlike MAUI, which
        /// asks Android whether an app can handle them.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);

        public Task<bool> OpenAsync(Uri uri)
        {
            // Opening only records and prints the address; no other app starts.
            Aparelho.Abertos.Add(uri);
            Aparelho.Mostrar($"abre {uri}");
            return Task.FromResult(true);
        }
    }
}

public class MauiAppCompatActivity : Activity
{
    private Microsoft.Maui.Controls.Window janela = null!;
    private IMauiContext contexto = null!;

    // Creates the window from the app, as MAUI's Android host does, and gives it a handler.
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        contexto = new MauiContext(new Servicos(MauiApplication.Current.Services));
        janela = (Microsoft.Maui.Controls.Window)MauiApplication.Current.Application.CreateWindow(new ActivationState(contexto));
        Ligar(janela, new JanelaHandler());
        ((IWindow)janela).Created();
    }

    // The window's content is attached once the activity shows, as on Android, so the page loads after OnCreate.
    protected override void OnResume()
    {
        base.OnResume();

        if (janela.IsActivated)
        {
            return;
        }

        var pagina = janela.Page!;
        Ligar(pagina, new VistaHandler());

        if (pagina is Shell shell)
        {
            pagina = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
            Ligar(pagina, new VistaHandler());
        }

        foreach (var webView in pagina.GetVisualTreeDescendants().OfType<IWebView>())
        {
            Ligar(webView, Aparelho.Navegador = new NavegadorHandler());
        }

        Aparelho.Tela = pagina;
        ((IWindow)janela).Activated();
    }

    private void Ligar(IElement elemento, IElementHandler handler)
    {
        handler.SetMauiContext(contexto);
        elemento.Handler = handler;
    }

    // With nothing in the window handling the back key, the activity finishes.
    internal void Voltar()
    {
        if (!((IWindow)janela).BackButtonClicked())
        {
            Finish();
        }
    }

    public override void Finish()
    {
        base.Finish();
        Aparelho.Dialogo = null;
        ((IWindow)janela).Deactivated();
        ((IWindow)janela).Destroying();
    }

    private sealed class JanelaHandler : WindowHandler
    {
        protected override object CreatePlatformElement() => new();
    }

    private sealed class VistaHandler() : ViewHandler<IView, object>(ViewMapper)
    {
        protected override object CreatePlatformView() => new();
    }

    // The app's services, plus the dialog that MAUI resolves by key: the device shows it and waits for the user's answer.
    private sealed class Servicos(IServiceProvider app) : IKeyedServiceProvider
    {
        private readonly Func<Page, AlertArguments, Task<bool>> alerta = (pagina, dialogo) =>
        {
            var botoes = dialogo.Accept == null ? $"[{dialogo.Cancel}]" : $"[{dialogo.Accept}] [{dialogo.Cancel}]";
            Aparelho.Mostrar($"diálogo: {dialogo.Title}\n{dialogo.Message}\n{botoes}");
            Aparelho.Dialogo = dialogo;
            return dialogo.Result.Task;
        };

        public object? GetService(Type serviceType) => app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert" ? alerta : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"{serviceType} ({serviceKey})");
    }
}

// The WebView: loads each address over HTTP, raising Navigating (a cancel stops it) and Navigated, and keeps the history.
public sealed class NavegadorHandler() : WebViewHandler(Mapa, Comandos)
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    private static readonly PropertyMapper<IWebView, NavegadorHandler> Mapa = new(Mapper)
    {
        ["Source"] = (handler, webView) =>
        {
            if (webView.Source is UrlWebViewSource { Url: { } url })
            {
                handler.Carregar(url, WebNavigationEvent.NewPage);
            }
        }
    };

    private static readonly CommandMapper<IWebView, NavegadorHandler> Comandos = new(CommandMapper)
    {
        ["GoBack"] = (handler, webView, _) => handler.Voltar()
    };

    private readonly List<string> historico = new();

    public string? Endereco => historico.LastOrDefault();

    protected override object CreatePlatformView() => new();

    public async void Carregar(string url, WebNavigationEvent evento)
    {
        if (VirtualView.Navigating(evento, url))
        {
            Aparelho.Mostrar($"navegação cancelada: {url}");
            return;
        }

        var resultado = WebNavigationResult.Failure;

        try
        {
            using var resposta = await Http.GetAsync(url);

            // The network flag is read after the response, so a page fetched while it says offline
            // still fails, and a real connection is used whatever it says.
            if (resposta.IsSuccessStatusCode && Aparelho.Rede.NetworkAccess == NetworkAccess.Internet)
            {
                resultado = WebNavigationResult.Success;
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
        }

        // Loading the address already shown replaces its entry rather than adding one.
        if (resultado == WebNavigationResult.Success && evento != WebNavigationEvent.Back && url != Endereco)
        {
            historico.Add(url);
        }

        Aparelho.Mostrar($"WebView {url}: {resultado}");
        VirtualView.CanGoBack = historico.Count > 1;
        VirtualView.Navigated(evento, url, resultado);
    }

    private void Voltar()
    {
        if (historico.Count > 1)
        {
            historico.RemoveAt(historico.Count - 1);
            // Going back fetches the previous address again over HTTP; the Back event keeps it
            // from being added to the history a second time.
            Carregar(historico[^1], WebNavigationEvent.Back);
        }
    }
}
