/*
 * Feeds Firebase messages straight into EsporteFirebaseMessagingService and inspects the
 * notification the device recorded. The title from the notification block wins over the data,
 * while the text and url come from the data. Defaults fill in whatever is missing. The assembly
 * attribute here runs every test in the assembly one at a time.
 */
using Firebase.Messaging;
using LorriTia.Platforms.Android.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorriTia.Tests;

public class NotificacaoTests
{
    private static Android.App.Notification Receber(RemoteMessage mensagem)
    {
        // Clearing first makes [^1] the notification this message produced.
        Aparelho.Notificacoes.Clear();
        new EsporteFirebaseMessagingService().OnMessageReceived(mensagem);
        return Aparelho.Notificacoes[^1].Notificacao;
    }

    [Fact]
    public void MensagemMostraNotificacaoNoCanalComBlocoAntesDosDados()
    {
        var dados = new Dictionary<string, string>
        {
            ["title"] = "Título dos dados",
            ["body"] = "Texto dos dados",
            ["url"] = "https://site.exemplo/noticia"
        };

        // The block has a title but a null body, so the text must come from the data.
        var notificacao = Receber(new RemoteMessage("remetente", dados, new("Título do bloco", null)));

        Assert.True(Aparelho.Canais.ContainsKey(notificacao.ChannelId!));
        Assert.Equal("Título do bloco", notificacao.Title);
        Assert.Equal("Texto dos dados", notificacao.Text);
        Assert.Equal("https://site.exemplo/noticia", notificacao.ContentIntent!.Intent.GetStringExtra("notification_url"));
    }

    [Fact]
    public void SemTituloNemTextoUsaOsPadroesESemUrlNaoPoeOExtra()
    {
        // A url of only blanks counts as absent; with no title at all, the channel's name is used.
        var notificacao = Receber(new RemoteMessage(null, new Dictionary<string, string> { ["url"] = "  " }));

        Assert.Equal(Aparelho.Canais[notificacao.ChannelId!].Name, notificacao.Title);
        Assert.Equal("Você recebeu uma nova atualização.", notificacao.Text);
        Assert.False(notificacao.ContentIntent!.Intent.Extras.ContainsKey("notification_url"));
    }
}
