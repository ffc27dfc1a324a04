// Stand-in for the app's web service (WSApp.asmx). It answers POST /WSApp.asmx/getLispingCatAd with an
// ASMX-style XML string holding the link given at its start (none: an empty string), on loopback only.
// Start: dotnet run --project stubs/webservice -- --port 5080 --link https://...
// The app reaches it through http_proxy=http://127.0.0.1:5080.
using System.Security;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

public static class webservice {
    public static WebApplication start(int port, string link) {
        var app = WebApplication.Create();
        app.Urls.Add("http://127.0.0.1:" + port);
        app.MapPost("/WSApp.asmx/getLispingCatAd", () => Results.Text(
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<string xmlns=\"http://tempuri.org/\">" + SecurityElement.Escape(link ?? "") + "</string>", "text/xml"));
        app.Start();
        return app;
    }

    public static void Main(string[] args) {
        int port = 5080;
        string link = null;
        for (int i = 0; i + 1 < args.Length; i += 2) {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            if (args[i] == "--link") link = args[i + 1];
        }
        start(port, link).WaitForShutdown();
    }
}
