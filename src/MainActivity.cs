/*
 * Android launcher activity that starts the app, hands notification links to MainPage and keeps
 * the status bar hidden. On creation it stores any link from the launching intent, initializes
 * Firebase, asks for the current messaging token and registers it through DispositivoApi. It also
 * requests notification permission and hides the status bar. Because LaunchMode is SingleTop, a
 * notification tapped while the activity is on top arrives through OnNewIntent, which swaps in the
 * new intent before reading the link. Hiding is reapplied on resume, on focus and on new intents.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Tasks;
using Android.OS;
using AndroidX.Core.View;
using LorriTia.Platforms.Android.Services;
using Firebase;
using Firebase.Messaging;

namespace LorriTia;

[Activity(
    Theme = "@style/Maui.SplashTheme",
    MainLauncher = true,
    LaunchMode = LaunchMode.SingleTop,
    ConfigurationChanges = ConfigChanges.ScreenSize
                         | ConfigChanges.Orientation
                         | ConfigChanges.UiMode
                         | ConfigChanges.ScreenLayout
                         | ConfigChanges.SmallestScreenSize
                         | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity, IOnSuccessListener
{
    /// <summary>
    /// Request code attached to the POST_NOTIFICATIONS permission request.
    /// </summary>
    private const int NotificationPermissionRequestCode = 1001;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Runs before any page may be loaded; in that case the link only waits in
        // MainPage.LinkNotificacao.
        AbrirLinkDaNotificacao();

        FirebaseApp.InitializeApp(this);

        // The token arrives asynchronously in OnSuccess, because this activity is the registered
        // success listener.
        FirebaseMessaging.Instance
            .GetToken()
            .AddOnSuccessListener(this);

        SolicitarPermissaoNotificacoes();
        OcultarStatusBar();
    }

    public void OnSuccess(Java.Lang.Object? result)
    {
        var token = result?.ToString();

        // A missing or blank token skips registration.
        if (string.IsNullOrWhiteSpace(token))
        {
            return;
        }

        Android.Util.Log.Info("FCM_EM", "Token atual recuperado.");

        // The returned task is discarded; RegistrarAsync catches and logs every exception itself,
        // so nothing escapes here.
        _ = DispositivoApi.RegistrarAsync(token);
    }

    protected override void OnResume()
    {
        base.OnResume();
        OcultarStatusBar();
    }

    public override void OnWindowFocusChanged(bool hasFocus)
    {
        base.OnWindowFocusChanged(hasFocus);

        if (hasFocus)
        {
            OcultarStatusBar();
        }
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);

        if (intent != null)
        {
            // Replaces the stored intent so AbrirLinkDaNotificacao reads the new notification's
            // extra, not the one that launched the activity.
            Intent = intent;
            AbrirLinkDaNotificacao();
        }

        OcultarStatusBar();
    }

    /// <summary>
    /// A tapped notification's link replaces the site root: a loaded page opens it at once, a new one at its first
    /// load.
    /// </summary>
    private void AbrirLinkDaNotificacao()
    {
        // An intent without the notification_url extra, such as an ordinary launch, leaves any
        // stored link untouched.
        var url = Intent?.GetStringExtra("notification_url");

        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        MainPage.LinkNotificacao = url;

        if (Shell.Current?.CurrentPage is MainPage { IsLoaded: true } pagina)
        {
            pagina.CarregarSite();
        }
    }

    private void SolicitarPermissaoNotificacoes()
    {
        // POST_NOTIFICATIONS is a runtime permission only from Android 13 (Tiramisu) on, so
        // earlier versions skip the request.
        if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
            return;

        if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
        {
            RequestPermissions(
                new[] { Android.Manifest.Permission.PostNotifications },
                NotificationPermissionRequestCode);
        }
    }

    private void OcultarStatusBar()
    {
        // Without a window there is nothing to adjust, so the call does nothing.
        if (Window == null)
            return;

        // Lets content draw behind the system bars, so the hidden status bar leaves no empty
        // strip.
        WindowCompat.SetDecorFitsSystemWindows(Window, false);

        var controller = new WindowInsetsControllerCompat(Window, Window.DecorView);
        controller.Hide(WindowInsetsCompat.Type.StatusBars());
        // A swipe shows the bars only transiently; the calls in OnResume, OnWindowFocusChanged and
        // OnNewIntent reapply the hiding.
        controller.SystemBarsBehavior =
            WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
    }
}
