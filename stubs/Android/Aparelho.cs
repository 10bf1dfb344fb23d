// Stand-in for the device itself: its main thread, network and screen, and what Android would show (log, channels, notifications, permissions, dialogs).
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;

public static class Aparelho
{
    private static readonly BlockingCollection<Action> Fila = new();
    private static readonly Thread Principal = new(Laco) { IsBackground = true, Name = "main" };

    static Aparelho() => Principal.Start();

    public static List<string> Log { get; } = new();
    public static Dictionary<string, NotificationChannel> Canais { get; } = new();
    public static List<(int Id, Notification Notificacao)> Notificacoes { get; } = new();
    public static HashSet<string> PermissoesConcedidas { get; } = new();
    public static List<string> PermissoesPedidas { get; } = new();
    public static List<Uri> Abertos { get; } = new();
    public static RedeDoAparelho Rede { get; } = new();

    public static Activity? Atividade { get; private set; }
    public static Page? Tela { get; internal set; }
    public static NavegadorHandler? Navegador { get; internal set; }
    public static AlertArguments? Dialogo { get; internal set; }

    internal static Despachante Despachantes { get; } = new();

    public static void Mostrar(string linha) => Console.WriteLine("[aparelho] " + linha);

    public static void Registrar(string linha)
    {
        lock (Log)
        {
            Log.Add(linha);
        }

        Mostrar(linha);
    }

    // Runs on the device's main thread and waits for it, as a user's touch or a system event would.
    public static T Executar<T>(Func<T> acao)
    {
        if (Thread.CurrentThread == Principal)
        {
            return acao();
        }

        var feito = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Fila.Add(() =>
        {
            try
            {
                feito.SetResult(acao());
            }
            catch (Exception ex)
            {
                feito.SetException(ex);
            }
        });
        return feito.Task.GetAwaiter().GetResult();
    }

    public static void Executar(Action acao) => Executar(() => { acao(); return true; });

    // The activity manager: a running activity of the same class with SingleTop gets the intent, else a new one starts.
    public static void Abrir(Intent intent) => Executar(() =>
    {
        var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop)
            || intent.Componente.GetCustomAttributes(typeof(ActivityAttribute), false)
                .OfType<ActivityAttribute>().Any(a => a.LaunchMode == Android.Content.PM.LaunchMode.SingleTop);

        if (singleTop && Atividade is { IsFinishing: false } atual && atual.GetType() == intent.Componente)
        {
            atual.EntregarIntent(intent);
            return;
        }

        Atividade = (Activity)Activator.CreateInstance(intent.Componente)!;
        Atividade.Iniciar(intent);
    });

    // The user taps the newest notification: it is dismissed and its content intent delivered.
    public static void TocarNotificacao() => Executar(() =>
    {
        if (Notificacoes.Count > 0)
        {
            var (id, notificacao) = Notificacoes[^1];
            Notificacoes.RemoveAt(Notificacoes.Count - 1);
            Mostrar($"toca a notificação {id}");
            Abrir(notificacao.ContentIntent!.Intent);
        }
    });

    // The user follows a link in the site.
    public static void Seguir(string url) => Executar(() => Navegador?.Carregar(url, WebNavigationEvent.NewPage));

    public static void Voltar() => Executar(() => (Atividade as MauiAppCompatActivity)?.Voltar());

    public static void Responder(bool sim) => Executar(() =>
    {
        var dialogo = Dialogo;
        Dialogo = null;
        dialogo?.SetResult(sim && dialogo.Accept != null);
    });

    // What is visible on the screen: the WebView's address, texts, buttons and the spinner.
    public static string Descrever() => Executar(() =>
    {
        var partes = new List<string>();

        void Visitar(Element elemento)
        {
            if (elemento is VisualElement { IsVisible: false })
            {
                return;
            }

            switch (elemento)
            {
                case WebView:
                    partes.Add($"WebView {Navegador?.Endereco}");
                    break;
                case Label label:
                    partes.Add($"\"{label.Text}\"");
                    break;
                case Button botao:
                    partes.Add($"[{botao.Text}]");
                    break;
                case ActivityIndicator indicador:
                    partes.Add(indicador.IsRunning ? "carregando" : "splash");
                    break;
            }

            foreach (var filho in ((IVisualTreeElement)elemento).GetVisualChildren().OfType<Element>())
            {
                Visitar(filho);
            }
        }

        if (Tela != null)
        {
            Visitar(Tela);
        }

        return string.Join(" | ", partes);
    });

    // The user taps the visible button.
    public static void Tocar() => Executar(() =>
    {
        static bool Visivel(Element? elemento) =>
            elemento == null || elemento is not VisualElement { IsVisible: false } && Visivel(elemento.Parent);

        var botao = Tela?.GetVisualTreeDescendants().OfType<Button>().FirstOrDefault(Visivel);
        ((IButton?)botao)?.Clicked();
    });

    private static void Laco()
    {
        SynchronizationContext.SetSynchronizationContext(new Contexto());

        foreach (var acao in Fila.GetConsumingEnumerable())
        {
            try
            {
                // An exception from a queued action is printed and the loop carries on, unlike
                // Android, where one left unhandled on the main thread ends the app.
                acao();
            }
            catch (Exception ex)
            {
                Mostrar($"erro: {ex}");
            }
        }
    }

    private sealed class Contexto : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => Fila.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object? state) => Executar(() => d(state));
    }

    internal sealed class Despachante : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => Thread.CurrentThread != Principal;

        public bool Dispatch(Action action)
        {
            Fila.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Fila.Add(action));
            return true;
        }

        /// <summary>
        /// Asking for a timer throws here, unlike MAUI's dispatchers, which return one.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
    }
}

public sealed class RedeDoAparelho : IConnectivity
{
    private NetworkAccess acesso = NetworkAccess.Internet;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

    /// <summary>
    /// A fixed WiFi profile is reported while access is Internet and none otherwise, unlike MAUI,
    /// which reports the device's real connections.
    /// </summary>
    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        acesso == NetworkAccess.Internet ? [ConnectionProfile.WiFi] : [];

    public NetworkAccess NetworkAccess
    {
        get => acesso;
        set
        {
            Aparelho.Executar(() =>
            {
                acesso = value;
                Aparelho.Mostrar($"rede: {value}");
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value, ConnectionProfiles));
            });
        }
    }
}
