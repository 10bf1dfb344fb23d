// Stand-in for the device itself: records what Android would show (log, channels, notifications, permissions) and prints it.
using Android.App;

public static class Aparelho
{
    public static List<string> Log { get; } = new();
    public static Dictionary<string, NotificationChannel> Canais { get; } = new();
    public static List<(int Id, Notification Notificacao)> Notificacoes { get; } = new();
    public static HashSet<string> PermissoesConcedidas { get; } = new();
    public static List<string> PermissoesPedidas { get; } = new();

    public static void Mostrar(string linha) => Console.WriteLine("[aparelho] " + linha);

    public static void Registrar(string linha)
    {
        lock (Log)
        {
            Log.Add(linha);
        }

        Mostrar(linha);
    }
}
