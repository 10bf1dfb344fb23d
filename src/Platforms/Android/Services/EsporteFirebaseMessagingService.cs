/*
 * Receives Firebase Cloud Messaging callbacks on Android and turns each incoming message into a
 * system notification. OnNewToken hands the new token to DispositivoApi.RegistrarAsync.
 * OnMessageReceived takes the title and body from the notification payload, falls back to data
 * keys and then to fixed defaults, and reads an optional url from the data. It passes these to
 * MostrarNotificacao, which makes sure the channel exists and posts a notification whose tap opens
 * MainActivity with the url as an extra.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Firebase.Messaging;

namespace LorriTia.Platforms.Android.Services;

[Service(Exported = false)]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class EsporteFirebaseMessagingService : FirebaseMessagingService
{
    private const string TAG = "FCM_GALVARIA";

    // The same id is used to create the channel and to build each notification; on Android 8 and
    // later a notification posted to a channel that doesn't exist is not shown.
    private const string ChannelId = "galvaria_geral";
    private const string ChannelName = "GalvaRia";
    private const string ChannelDescription = "Notificações do GalvaRia";

    public override void OnNewToken(string token)
    {
        global::Android.Util.Log.Info("FCM_EM", "Token FCM criado ou atualizado.");

        // The task is discarded, so the callback returns at once and any failure in registration
        // is not observed here.
        _ = DispositivoApi.RegistrarAsync(token);
    }

    public override void OnMessageReceived(RemoteMessage message)
    {
        base.OnMessageReceived(message);

        global::Android.Util.Log.Info(TAG, "Mensagem recebida de: " + message.From);

        var notification = message.GetNotification();

        string? title = null;
        string? body = null;
        string? url = null;

        if (notification != null)
        {
            title = notification.Title;
            body = notification.Body;
        }

        // A notification title wins even when empty, since only null falls through; a data-only
        // message with a "title" key but no "body" gets that title and the fixed body text.
        title = title
            ?? ObterDado(message, "title")
            ?? ChannelName;

        body = body
            ?? ObterDado(message, "body")
            ?? "Você recebeu uma nova atualização.";

        url = ObterDado(message, "url");

        MostrarNotificacao(title, body, url);
    }

    private string? ObterDado(RemoteMessage message, string chave)
    {
        if (message.Data == null)
            return null;

        if (message.Data.TryGetValue(chave, out var valor))
            return valor;

        return null;
    }

    private void MostrarNotificacao(string titulo, string texto, string? url)
    {
        CriarCanalNotificacao();

        // ClearTop with SingleTop reuses a running MainActivity at the top of the stack and
        // delivers this intent to it instead of stacking a new instance.
        Intent intent = new Intent(this, typeof(MainActivity));

        intent.AddFlags(
            ActivityFlags.ClearTop
            | ActivityFlags.SingleTop
        );

        if (!string.IsNullOrWhiteSpace(url))
        {
            intent.PutExtra("notification_url", url);
        }

        // The time in milliseconds is reduced to fit an int, for example 2,147,483,650 %
        // 2,147,483,647 = 3. The same value serves as the PendingIntent request code, so each
        // notification keeps its own url extra instead of UpdateCurrent overwriting an earlier
        // one.
        int notificationId = (int)(DateTimeOffset.Now.ToUnixTimeMilliseconds() % int.MaxValue);

        PendingIntentFlags flags =
            PendingIntentFlags.UpdateCurrent
            | PendingIntentFlags.Immutable;

        PendingIntent pendingIntent = PendingIntent.GetActivity(
            this,
            notificationId,
            intent,
            flags
        );

        NotificationCompat.Builder builder =
            new NotificationCompat.Builder(this, ChannelId)
                .SetSmallIcon(ApplicationInfo.Icon)
                .SetContentTitle(titulo)
                .SetContentText(texto)
                .SetStyle(
                    new NotificationCompat.BigTextStyle()
                        .BigText(texto)
                )
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

        NotificationManagerCompat managerCompat = NotificationManagerCompat.From(this);

        managerCompat.Notify(notificationId, builder.Build());
    }

    private void CriarCanalNotificacao()
    {
        // Notification channels exist only from API 26, so older versions skip creation and the
        // builder's channel id is ignored.
        if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            return;

        NotificationChannel canal = new NotificationChannel(
            ChannelId,
            ChannelName,
            NotificationImportance.High)
        {
            Description = ChannelDescription
        };

        NotificationManager? manager =
            (NotificationManager?)GetSystemService(NotificationService);

        manager?.CreateNotificationChannel(canal);
    }
}
