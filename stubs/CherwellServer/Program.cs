// Stand-in for a Cherwell Service Management server: the REST calls that the Cherwell client makes,
// served in memory from seed.json. Start: dotnet run --project stubs/CherwellServer -- --urls http://127.0.0.1:5080
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace CherwellServer
{
    public static class StandIn
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var store = Store.Load(Path.Combine(System.AppContext.BaseDirectory, "seed.json"));

            app.Use(async (context, next) =>
            {
                try
                {
                    if (!context.Request.Path.StartsWithSegments("/token"))
                    {
                        store.Authorize(context.Request.Headers.Authorization.ToString());
                    }
                    await next();
                }
                catch (CherwellError e)
                {
                    context.Response.StatusCode = e.Status;
                    await context.Response.WriteAsJsonAsync(e.Body);
                }
            });

            app.MapPost("/token", (HttpRequest request) => store.Token(request.Form));
            app.MapDelete("/api/V1/logout", (HttpRequest request) => store.Logout(request.Headers.Authorization.ToString()));
            // The type segment is ignored and all top-level objects are listed; in the Cherwell
            // API it selects a kind of object, such as Major, Supporting, Lookup or Groups.
            app.MapGet("/api/V1/getbusinessobjectsummaries/type/{type}", (string type) => store.Summaries());
            app.MapGet("/api/V1/getbusinessobjectsummary/busobname/{name}", (string name) => new[] { Store.Summary(store.FindByName(name)) });
            app.MapGet("/api/V1/getbusinessobjectschema/busobid/{busObId}", (string busObId) => store.Schema(busObId));
            app.MapPost("/api/V1/getbusinessobjecttemplate", (TemplateRequest request) => store.Template(request.BusObId));
            app.MapPost("/api/V1/fieldvalues", (LookupRequest request) => store.FieldValues(request));
            app.MapPost("/api/V1/savebusinessobject", (SaveRequest request) => store.Save(request));
            app.MapGet("/api/V1/getbusinessobject/busobid/{busObId}/busobrecid/{recId}", (string busObId, string recId) => store.Read(busObId, recId));
            app.MapDelete("/api/V1/deletebusinessobject/busobid/{busObId}/busobrecid/{recId}", (string busObId, string recId) => store.Delete(busObId, recId));
            app.MapPost("/api/V1/getsearchresults", (SearchRequest request) => store.Search(request));
            // Offset and total size are ignored, so each call stores its body as a new whole
            // attachment; in the Cherwell API they let one file arrive in chunks.
            app.MapPost("/api/V1/uploadbusinessobjectattachment/filename/{filename}/busobid/{busObId}/busobrecid/{recId}/offset/{offset}/totalsize/{totalSize}",
                async (string filename, string busObId, string recId, HttpRequest request) =>
                {
                    var content = new MemoryStream();
                    await request.Body.CopyToAsync(content);
                    return Results.Json(store.Upload(busObId, recId, filename, request.Query["displaytext"], content.ToArray()));
                });
            app.MapGet("/api/V1/getbusinessobjectattachments/busobid/{busObId}/busobrecid/{recId}/type/{type}/attachmenttype/{attachmentType}",
                (string busObId, string recId) => store.Attachments(busObId, recId));
            app.MapGet("/api/V1/getbusinessobjectattachment/attachmentid/{attachmentId}/busobid/{busObId}/busobrecid/{recId}",
                (string attachmentId, string busObId, string recId) => Results.Bytes(store.Download(busObId, recId, attachmentId)));

            return app;
        }
    }
}
