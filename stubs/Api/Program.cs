// Stand-in for the site and its app API, on this machine: the site's pages, the update check and the devices' registration.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

ApiLorriTia.Criar(args).Run();

public static class ApiLorriTia
{
    public static ConcurrentDictionary<string, JsonObject> Dispositivos { get; } = new();

    public static WebApplication Criar(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();

        // The latest published version is read at each request, so editing the file takes effect at once.
        var ultimaVersao = app.Configuration["UltimaVersao"]
            ?? Path.Combine(app.Environment.ContentRootPath, "ultima_versao.json");

        app.MapGet("/api/app/verificar_atualizacao.php", (string? build) =>
        {
            if (!int.TryParse(build, out var atual))
            {
                return Results.Json(new { sucesso = false, mensagem = "Build inválido." });
            }

            var ultima = JsonNode.Parse(File.ReadAllText(ultimaVersao))!;

            return Results.Json(new
            {
                sucesso = true,
                atualizacao_disponivel = (int)ultima["build"]! > atual,
                versao_atual = atual,
                ultima_versao = ultima
            });
        });

        // A device is kept by its token: posting the same token again replaces it.
        app.MapPost("/api/app/registrar_dispositivo.php", (JsonObject dispositivo) =>
        {
            var token = dispositivo["token"]?.GetValue<string>();

            if (string.IsNullOrWhiteSpace(token))
            {
                return Results.Json(new { sucesso = false, mensagem = "Token não informado." }, statusCode: 400);
            }

            Dispositivos[token] = dispositivo;
            Console.WriteLine($"dispositivo registrado: {dispositivo.ToJsonString()}");
            return Results.Json(new { sucesso = true, mensagem = "Dispositivo registrado." });
        });

        app.MapFallback((HttpContext contexto) =>
            Results.Content($"<!DOCTYPE html><html><body><h1>LorriTia</h1><p>{contexto.Request.Path}</p></body></html>", "text/html"));

        return app;
    }
}
