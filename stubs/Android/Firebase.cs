// Stand-in for Firebase Messaging and Play services Tasks: a token per install, handed to the app as Android would.
namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object? result);
    }

    public class Task(Java.Lang.Object? result)
    {
        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            // The listener runs at once on the caller's thread, unlike Play services, which calls
            // it on the main thread after the task completes.
            listener.OnSuccess(result);
            return this;
        }
    }
}

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp InitializeApp(Android.Content.Context context)
        {
            Aparelho.Registrar("I/FirebaseApp: inicializado");
            return new FirebaseApp();
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new();

        /// <summary>
        /// The token is made locally at random when Instance is first used, not issued by Firebase.
        /// </summary>
        public string Token { get; private set; } = Guid.NewGuid().ToString("N");

        public Android.Gms.Tasks.Task GetToken() => new(new Java.Lang.String(Token));

        // The device's side: Android hands a new token and each message to the app's service for MESSAGING_EVENT.
        public void NovoToken()
        {
            Token = Guid.NewGuid().ToString("N");
            Aparelho.Executar(() => Servico().OnNewToken(Token));
        }

        public void Entregar(RemoteMessage mensagem) => Aparelho.Executar(() => Servico().OnMessageReceived(mensagem));

        private static FirebaseMessagingService Servico() =>
            (FirebaseMessagingService)Activator.CreateInstance(Microsoft.Maui.MauiApplication.Current.GetType().Assembly.GetTypes().First(tipo =>
                tipo.GetCustomAttributes(typeof(Android.App.IntentFilterAttribute), false)
                    .OfType<Android.App.IntentFilterAttribute>()
                    .Any(filtro => filtro.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))))!;
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class RemoteMessage(string? from, IDictionary<string, string> data, RemoteMessage.Notification? notification = null)
    {
        public string? From { get; } = from;
        public IDictionary<string, string> Data { get; } = data;

        public Notification? GetNotification() => notification;

        public class Notification(string? title, string? body)
        {
            public string? Title { get; } = title;
            public string? Body { get; } = body;
        }
    }
}
