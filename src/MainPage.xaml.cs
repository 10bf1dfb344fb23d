/*
 * Shows the site in a WebView and switches between three layers: splash, WebView and error panel,
 * following connectivity. A load starts on Loaded, or whenever CarregarSite is called. It opens a
 * pending notification link once, otherwise the site root. Navigation events cancel a load or show
 * the error panel when offline, and the first successful navigation fades the splash out. After
 * the first load the page asks AtualizacaoService for an update, then offers or requires opening
 * the APK download over HTTPS. Connectivity is watched only while the page is shown, and every
 * return to Internet reloads the site. Back presses walk the WebView history before leaving.
 */
using LorriTia.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace LorriTia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Computed once per process through Servidor.Endereco.
        /// </summary>
        private static readonly string SiteUrl = Servidor.Endereco("https://galvaria.app.br");

        /// <summary>
        /// Prevents update checks from overlapping.
        /// </summary>
        private bool verificandoAtualizacao;
        /// <summary>
        /// Once an update has been shown, later checks on this page instance return at once.
        /// </summary>
        private bool atualizacaoExibida;
        private bool monitorandoConexao;
        /// <summary>
        /// Stays true until the first successful navigation; while it is true, each load shows the
        /// splash and the spinner.
        /// </summary>
        private bool primeiraCarga = true;

        /// <summary>
        /// A notification's link, opened by the next load in place of the site root.
        /// </summary>
        internal static string? LinkNotificacao { get; set; }

        public MainPage()
        {
            InitializeComponent();

            // Loaded is also the state MainActivity checks (IsLoaded) before telling the page to
            // navigate at once.
            Loaded += MainPage_Loaded;
        }

        private async void MainPage_Loaded(object? sender, EventArgs e)
        {
            // If offline at load, neither the site nor the update check runs, and a later
            // connectivity reload calls only CarregarSite, so the check is not retried.
            if (!TemInternet())
            {
                ExibirErroConexao();
                return;
            }

            CarregarSite();

            // Navigation has already started, so the update dialog can appear while the splash is
            // still visible.
            await VerificarAtualizacaoAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag keeps the handler from being subscribed twice if OnAppearing repeats
            // without OnDisappearing.
            if (!monitorandoConexao)
            {
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
                monitorandoConexao = true;
            }

            if (!TemInternet())
            {
                ExibirErroConexao();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (monitorandoConexao)
            {
                // Changes while the page is hidden are missed; OnAppearing only shows the error
                // panel when offline and does not reload.
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
                monitorandoConexao = false;
            }
        }

        private void Connectivity_ConnectivityChanged(
            object? sender,
            ConnectivityChangedEventArgs e)
        {
            // The event can arrive off the UI thread, so view changes are marshalled to the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Any access level other than full Internet, such as ConstrainedInternet or Local,
                // counts as offline.
                if (e.NetworkAccess != NetworkAccess.Internet)
                {
                    ExibirErroConexao();
                    return;
                }

                OcultarErroConexao();
                // Reloads LinkNotificacao or the site root, replacing whatever page the WebView
                // was showing.
                CarregarSite();
            });
        }

        private static bool TemInternet()
        {
            try
            {
                return Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
            }
            catch
            {
                // Any exception from the connectivity API is treated as no connection.
                return false;
            }
        }

        private void ExibirErroConexao()
        {
            // Stops the spinner and hides the splash even during the first load; primeiraCarga
            // stays true, so the next load shows the splash again.
            LoadingIndicator.IsRunning = false;

            SplashContainer.IsVisible = false;
            SiteWebView.IsVisible = false;
            ErrorContainer.IsVisible = true;
        }

        private void OcultarErroConexao()
        {
            // Leaves the splash alone; the CarregarSite call that follows decides whether it
            // shows.
            ErrorContainer.IsVisible = false;
            SiteWebView.IsVisible = true;
        }

        internal void CarregarSite()
        {
            if (!TemInternet())
            {
                ExibirErroConexao();
                return;
            }

            ErrorContainer.IsVisible = false;
            SiteWebView.IsVisible = true;

            if (primeiraCarga)
            {
                SplashContainer.IsVisible = true;
                SplashContainer.Opacity = 1;
                LoadingIndicator.IsRunning = true;
            }

            // A pending link is used once. For example, MainActivity stores a link, the next
            // CarregarSite opens it and clears it, and a later connectivity reload opens SiteUrl.
            SiteWebView.Source = LinkNotificacao ?? SiteUrl;
            LinkNotificacao = null;
        }

        private void SiteWebView_Navigating(
            object? sender,
            WebNavigatingEventArgs e)
        {
            // Cancelling also stops link clicks inside the site while offline.
            if (!TemInternet())
            {
                e.Cancel = true;
                ExibirErroConexao();
                return;
            }

            ErrorContainer.IsVisible = false;
            SiteWebView.IsVisible = true;
        }

        private async void SiteWebView_Navigated(
            object? sender,
            WebNavigatedEventArgs e)
        {
            if (!TemInternet())
            {
                ExibirErroConexao();
                return;
            }

            // Any result other than Success, including a cancel from SiteWebView_Navigating, ends
            // in the error panel.
            if (e.Result == WebNavigationResult.Success)
            {
                ErrorContainer.IsVisible = false;
                SiteWebView.IsVisible = true;

                if (primeiraCarga)
                {
                    // Cleared before the await, so a second Navigated during the 300 ms fade does
                    // not start another fade.
                    primeiraCarga = false;

                    LoadingIndicator.IsRunning = false;

                    await SplashContainer.FadeToAsync(0, 300);

                    SplashContainer.IsVisible = false;
                    // Restores full opacity after hiding, so the next time the splash is shown it
                    // starts opaque.
                    SplashContainer.Opacity = 1;
                }
                return;
            }

            ExibirErroConexao();
        }

        private void RetryButton_Clicked(object? sender, EventArgs e)
        {
            if (!TemInternet())
            {
                ExibirErroConexao();
                return;
            }

            ErrorContainer.IsVisible = false;
            SiteWebView.IsVisible = true;

            if (primeiraCarga)
            {
                SplashContainer.IsVisible = true;
                SplashContainer.Opacity = 1;
                LoadingIndicator.IsRunning = true;
            }

            // CarregarSite checks connectivity again and then sets the WebView source.
            CarregarSite();
        }

        private async Task VerificarAtualizacaoAsync()
        {
            if (verificandoAtualizacao || atualizacaoExibida)
            {
                return;
            }

            if (!TemInternet())
            {
                return;
            }

            // Set only after the offline check, so an offline call leaves the check free to run
            // later.
            verificandoAtualizacao = true;

            try
            {
                var atualizacao =
                    await AtualizacaoService.VerificarAsync();

                // Null means there is no update; atualizacaoExibida stays false, so a later call
                // checks again.
                if (atualizacao == null)
                {
                    return;
                }

                // Set before any dialog, so a new check after finally resets
                // verificandoAtualizacao will not show it again.
                atualizacaoExibida = true;

                var versaoInstalada =
                    AppInfo.Current.VersionString;

                var titulo =
                    string.IsNullOrWhiteSpace(atualizacao.Titulo)
                        ? "Nova versão disponível"
                        : atualizacao.Titulo.Trim();

                var mensagem =
                    $"Uma nova versão do GalvaRia está disponível.\n\n" +
                    $"Versão instalada: {versaoInstalada}\n" +
                    $"Nova versão: {atualizacao.Versao}";

                if (!string.IsNullOrWhiteSpace(atualizacao.Changelog))
                {
                    mensagem +=
                        $"\n\nNovidades:\n{atualizacao.Changelog.Trim()}";
                }

                // A mandatory update gets a single-button alert, and closing the alert always
                // leads to the download; afterwards the page stays usable.
                if (atualizacao.Obrigatoria)
                {
                    mensagem +=
                        "\n\nEsta atualização é necessária para utilizar a versão mais recente do aplicativo.";

                    await DisplayAlertAsync(
                        titulo,
                        mensagem,
                        "Atualizar agora");

                    await AbrirAtualizacaoAsync(atualizacao.ApkUrl);

                    return;
                }

                var atualizarAgora =
                    await DisplayAlertAsync(
                        titulo,
                        mensagem,
                        "Atualizar agora",
                        "Depois");

                if (atualizarAgora)
                {
                    // Choosing "Depois" closes the dialog, and this page instance does not offer
                    // the update again.
                    await AbrirAtualizacaoAsync(atualizacao.ApkUrl);
                }
            }
            catch (Exception ex)
            {
                // Failures in the check or in the dialogs are only written to debug output; the
                // user sees nothing.
                System.Diagnostics.Debug.WriteLine(
                    $"[ATUALIZACAO] {ex}");
            }
            finally
            {
                verificandoAtualizacao = false;
            }
        }

        private async Task AbrirAtualizacaoAsync(string? apkUrl)
        {
            // Null becomes empty, so a single whitespace test covers null, empty and blank URLs.
            apkUrl = apkUrl?.Trim() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(apkUrl))
            {
                await DisplayAlertAsync(
                    "Atualização",
                    "O endereço para download da atualização não foi informado.",
                    "OK");
                return;
            }

            if (!Uri.TryCreate(
                    apkUrl,
                    UriKind.Absolute,
                    out var uri) ||
                uri.Scheme != Uri.UriSchemeHttps)
            {
                await DisplayAlertAsync(
                    "Atualização",
                    "O endereço da atualização é inválido.",
                    "OK");
                return;
            }

            try
            {
                // Hands the URI to the OS; false means no app accepted it.
                var aberto =
                    await Launcher.Default.OpenAsync(uri);

                if (!aberto)
                {
                    await DisplayAlertAsync(
                        "Atualização",
                        "Não foi possível abrir o download da nova versão.",
                        "OK");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(
                    $"[ATUALIZACAO DOWNLOAD] {ex}");

                await DisplayAlertAsync(
                    "Atualização",
                    "Não foi possível iniciar o download da nova versão.",
                    "OK");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // With the error panel up, Back skips the WebView history and takes the default
            // action.
            if (ErrorContainer.IsVisible)
            {
                return base.OnBackButtonPressed();
            }

            // Back steps through the site's history before it leaves the page.
            if (SiteWebView.CanGoBack)
            {
                SiteWebView.GoBack();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
