// Stand-in for AndroidX Core: notification builder and manager, window insets; the device records what they show.
namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;

    public static class NotificationCompat
    {
        public class Style
        {
        }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string? text) => this;
        }

        public class Builder(Context context, string channelId)
        {
            private readonly Notification notification = new() { ChannelId = channelId };

            /// <summary>
            /// Icon, style and auto-cancel are ignored here, unlike NotificationCompat, which
            /// applies them.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetStyle(Style? style) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentTitle(string? title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string? text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent? intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Each Build returns the same Notification object, so setters called after it change
            /// notifications already built, unlike the library, which makes a new one each time.
            /// </summary>
            public Notification Build() => notification;
        }
    }

    public sealed class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new();

        // Posting with an id already shown replaces that notification, as Android does.
        public void Notify(int id, Notification notification)
        {
            // From Android 8 a notification on a channel that was never created is dropped.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O
                && !Aparelho.Canais.ContainsKey(notification.ChannelId ?? ""))
            {
                Aparelho.Mostrar($"notificação {id} descartada: canal {notification.ChannelId} não existe");
                return;
            }

            Aparelho.Notificacoes.RemoveAll(n => n.Id == id);
            Aparelho.Notificacoes.Add((id, notification));

            var extras = notification.ContentIntent?.Intent.Extras ?? new Dictionary<string, string>();
            Aparelho.Mostrar($"notificação {id} [{notification.ChannelId}] {notification.Title}: {notification.Text}"
                + string.Concat(extras.Select(e => $" {e.Key}={e.Value}")));
        }
    }
}

namespace AndroidX.Core.View
{
    using Android.Views;

    public static class WindowCompat
    {
        public static void SetDecorFitsSystemWindows(Window window, bool decorFitsSystemWindows) =>
            window.DecorFitsSystemWindows = decorFitsSystemWindows;
    }

    public static class WindowInsetsCompat
    {
        public static class Type
        {
            public static int StatusBars() => 1;
        }
    }

    public sealed class WindowInsetsControllerCompat(Window window, View view)
    {
        public const int BehaviorShowTransientBarsBySwipe = 2;

        public int SystemBarsBehavior { get; set; }

        public void Hide(int types)
        {
            if ((types & WindowInsetsCompat.Type.StatusBars()) != 0 && !window.StatusBarOculta)
            {
                window.StatusBarOculta = true;
                Aparelho.Mostrar("barra de status oculta");
            }
        }
    }
}
