// Stand-in for MAUI's Android host classes (MauiApplication, MauiAppCompatActivity).
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui;

public abstract class MauiApplication : Context
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
    {
    }

    protected abstract MauiApp CreateMauiApp();
}

public class MauiAppCompatActivity : Activity
{
}
