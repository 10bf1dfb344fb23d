// Stand-in for the Android SDK bindings: the types and members that the app calls, recording what the device would show.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }

    public class Activity : Context
    {
        public Intent? Intent { get; set; }
        public Android.Views.Window? Window { get; private set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnResume() { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        protected virtual void OnNewIntent(Intent? intent) { }

        /// <summary>
        /// Grants come only from Aparelho.PermissoesConcedidas, unlike Android, which checks what
        /// the user has granted to the package.
        /// </summary>
        public Permission CheckSelfPermission(string permission) =>
            Aparelho.PermissoesConcedidas.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>
        /// The request is only recorded and printed: no system dialog appears and no result comes
        /// back, unlike Android.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Aparelho.PermissoesPedidas.AddRange(permissions);
            Aparelho.Mostrar($"pede permissão: {string.Join(", ", permissions)} ({requestCode})");
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            Aparelho.Mostrar($"{GetType().Name} fechada");
        }

        // The activity manager's part: a new activity is attached to its window, then created, resumed and focused.
        internal void Iniciar(Intent intent)
        {
            Intent = intent;
            Window = new Android.Views.Window();
            OnCreate(null);
            OnResume();
            OnWindowFocusChanged(true);
        }

        internal void EntregarIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Service : Context
    {
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public sealed class PendingIntent
    {
        public Intent Intent { get; private init; } = null!;

        /// <summary>
        /// Context, request code and flags are ignored and a new wrapper is made on each call,
        /// unlike Android, where they decide whether an existing pending intent is reused or
        /// updated.
        /// </summary>
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new() { Intent = intent };
    }

    public enum NotificationImportance
    {
        High = 4
    }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public NotificationImportance Importance { get; } = importance;
        public string? Description { get; set; }
    }

    public class NotificationManager
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            Aparelho.Canais[channel.Id] = channel;
            Aparelho.Mostrar($"canal {channel.Id}: {channel.Name} ({channel.Importance})");
        }
    }

    public class Notification
    {
        public string? ChannelId { get; internal set; }
        public string? Title { get; internal set; }
        public string? Text { get; internal set; }
        public PendingIntent? ContentIntent { get; internal set; }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new();

        public object? GetSystemService(string name) =>
            name == NotificationService ? new Android.App.NotificationManager() : null;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        SingleTop = 0x20000000
    }

    public class Intent(Context? context, Type type)
    {
        private readonly Dictionary<string, string> extras = new();

        public Type Componente { get; } = type;
        public ActivityFlags Flags { get; private set; }
        public IReadOnlyDictionary<string, string> Extras => extras;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string? value)
        {
            // A null value is stored as an empty string, so GetStringExtra gives "" where Android
            // gives null.
            extras[name] = value ?? "";
            return this;
        }

        public string? GetStringExtra(string name) => extras.GetValueOrDefault(name);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class ApplicationInfo
    {
        public int Icon { get; set; } = 1;
    }
}

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static string? Model { get; set; } = "Aparelho LorriTia";

        public static class VERSION
        {
            /// <summary>
            /// This is settable, with a fixed default here, unlike Android, where it is read-only
            /// and reports the device.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            public static string? Release { get; set; } = "13";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Info(string tag, string msg) => Aparelho.Registrar($"I/{tag}: {msg}");
        public static void Warn(string tag, string msg) => Aparelho.Registrar($"W/{tag}: {msg}");
        public static void Error(string tag, string msg) => Aparelho.Registrar($"E/{tag}: {msg}");
    }
}

namespace Android.Views
{
    public class View
    {
    }

    public class Window
    {
        public View DecorView { get; } = new();
        public bool DecorFitsSystemWindows { get; internal set; } = true;
        public bool StatusBarOculta { get; internal set; }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public sealed class String(string valor) : Object
    {
        public override string ToString() => valor;
    }
}
