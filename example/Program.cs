// The Android host's part: creates the application, launches its main activity and turns lines on standard input into device events.
using Android.Content;
using Android.Runtime;
using Firebase.Messaging;
using LorriTia;
using Microsoft.Maui.Networking;

// Executar runs the factory on the device's main thread and waits, so the application and what its
// OnCreate sets up belong to that thread.
var app = Aparelho.Executar(() =>
{
    var aplicacao = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
    aplicacao.OnCreate();
    return aplicacao;
});

Aparelho.Abrir(new Intent(app, typeof(MainActivity)));

// The loop ends when the activity finishes, as after back with nothing left to go back to, at the
// end of input, or on quit.
while (Aparelho.Atividade is { IsFinishing: false } && Console.ReadLine() is { } linha && linha != "quit")
{
    var partes = linha.Trim().Split(' ', 2);
    var argumento = partes.Length > 1 ? partes[1] : "";

    switch (partes[0])
    {
        case "screen":
            Console.WriteLine(Aparelho.Descrever());
            break;
        case "offline":
            Aparelho.Rede.NetworkAccess = NetworkAccess.None;
            break;
        case "online":
            Aparelho.Rede.NetworkAccess = NetworkAccess.Internet;
            break;
        case "link":
            Aparelho.Seguir(argumento);
            break;
        case "back":
            Aparelho.Voltar();
            break;
        case "retry":
            Aparelho.Tocar();
            break;
        case "push":
            // The extra bars ensure three fields, and empty ones are dropped: "Oi|Olá" gives Oi,
            // Olá, "", "", so only title and body are set.
            var campos = (argumento + "||").Split('|');
            var dados = new[] { "title", "body", "url" }.Zip(campos)
                .Where(c => c.Second != "").ToDictionary(c => c.First, c => c.Second);
            FirebaseMessaging.Instance.Entregar(new RemoteMessage("aparelho", dados));
            break;
        case "tap":
            Aparelho.TocarNotificacao();
            break;
        case "token":
            FirebaseMessaging.Instance.NovoToken();
            break;
        case "yes" or "no":
            Aparelho.Responder(partes[0] == "yes");
            break;
        default:
            Console.WriteLine("comandos: screen, offline, online, link <endereço>, back, retry, yes, no, push <título>|<texto>|<url>, tap, token, quit");
            break;
    }
}
