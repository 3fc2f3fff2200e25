// Stands in for the app's back-office web server, which can't be had: it serves the records of
// DATA_DIR/data.json and the files of DATA_DIR/{documents,cartes,files} at the routes the app
// calls. Changes (users saved or deleted, plans removed) stay in memory only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace DaldaNor.Server
{
    public static class ServerStandIn
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        static readonly string[] Tables = { "Plans", "Devis", "Procedures", "Rapports", "Niveaux", "Usagers" };
        static readonly string[] FileFolders = { "documents", "cartes", "files" };

        // A 1x1 transparent GIF.
        static readonly byte[] PingGif =
        {
            0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0x01, 0x00, 0x01, 0x00, 0x80, 0x00, 0x00, 0x00, 0x00, 0x00,
            0xFF, 0xFF, 0xFF, 0x21, 0xF9, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x2C, 0x00, 0x00, 0x00, 0x00,
            0x01, 0x00, 0x01, 0x00, 0x00, 0x02, 0x02, 0x44, 0x01, 0x00, 0x3B
        };

        static readonly JsonSerializerOptions OutputOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// dotnet run --project stubs/DaldaNor.Server -- DATA_DIR [--urls URL]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0].StartsWith("--", StringComparison.Ordinal))
            {
                Console.Error.WriteLine("usage: DaldaNor.Server DATA_DIR [--urls " + DefaultUrl + "]");
                return 2;
            }
            string url = DefaultUrl;
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    url = args[++i];
                }
                else if (args[i].StartsWith("--urls=", StringComparison.Ordinal))
                {
                    url = args[i].Substring("--urls=".Length);
                }
            }
            Build(args[0], url).Run();
            return 0;
        }

        /// <summary>
        /// Loads DATA_DIR/data.json and maps the routes. The app is returned not yet started: call
        /// Run, or StartAsync/StopAsync.
        /// </summary>
        public static WebApplication Build(string dataDir, string url)
        {
            string root = Path.GetFullPath(dataDir);
            Store store = new Store(Path.Combine(root, "data.json"));

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ServerStandIn).Assembly.GetName().Name,
                ContentRootPath = root
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            WebApplication app = builder.Build();

            app.MapGet("/Images/ping.gif", () => Results.File(PingGif, "image/gif"));
            foreach (string folder in FileFolders)
            {
                string dir = Path.Combine(root, folder);
                app.MapGet("/" + folder + "/{name}", (string name) => ServeFile(dir, name));
            }

            MapList(app, "/NPlan/GetViewBorne", store, "Plans");
            MapList(app, "/NPlan/GetDevisBorne", store, "Devis");
            MapList(app, "/NPlan/GetProceduresBorne", store, "Procedures");
            MapList(app, "/NPlan/GetRapportsBorne", store, "Rapports");
            MapList(app, "/NUsager/GetUsagersBorne", store, "Usagers");
            MapList(app, "/NUsager/GetDeletedUsagers", store, Store.Deleted);
            app.MapGet("/NNiveauBDPLAN/GetNiveaux", () => Json(store.Since("Niveaux", 0)));

            MapMax(app, "/NPlan/GetMaxId", store, "Plans");
            MapMax(app, "/NPlan/GetMaxIdDevis", store, "Devis");
            MapMax(app, "/NPlan/GetMaxIdProcedures", store, "Procedures");
            MapMax(app, "/NPlan/GetMaxIdRapports", store, "Rapports");
            MapMax(app, "/NNiveauBDPLAN/GetMaxId", store, "Niveaux");
            MapMax(app, "/NUsager/GetMaxId", store, "Usagers", Store.Deleted);

            app.MapGet("/NPlan/RemovePlanFromMap", (HttpRequest request) =>
                Json(store.RemovePlan(QueryNumber(request, "PlanId", long.MinValue))));
            app.MapPost("/NUsager/SaveUsager", async (HttpRequest request) =>
            {
                JsonObject usager = await ReadUsager(request);
                return usager == null ? Results.BadRequest() : Json(store.SaveUsager(usager));
            });
            app.MapPost("/NUsager/DeleteUsager", async (HttpRequest request) =>
            {
                JsonObject usager = await ReadUsager(request);
                return usager == null ? Results.BadRequest() : Json(store.DeleteUsager(usager));
            });
            return app;
        }

        static void MapList(WebApplication app, string route, Store store, string table)
        {
            app.MapGet(route, (HttpRequest request) => Json(store.Since(table, QueryNumber(request, "UpdateId", 0))));
        }

        static void MapMax(WebApplication app, string route, Store store, params string[] tables)
        {
            app.MapGet(route, () => Json(store.MaxUpdateId(tables)));
        }

        static IResult Json(JsonNode node)
        {
            return Results.Content(node.ToJsonString(OutputOptions), "application/json; charset=utf-8");
        }

        static IResult Json(long number)
        {
            return Results.Content(number.ToString(CultureInfo.InvariantCulture), "application/json; charset=utf-8");
        }

        static long QueryNumber(HttpRequest request, string name, long missing)
        {
            long value;
            return long.TryParse(request.Query[name].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : missing;
        }

        static IResult ServeFile(string dir, string name)
        {
            string baseDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(baseDir, name));
            if (name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == ".." || !path.StartsWith(baseDir, StringComparison.Ordinal))
            {
                return Results.BadRequest();
            }
            if (!File.Exists(path))
            {
                return Results.NotFound();
            }
            string contentType;
            if (!new FileExtensionContentTypeProvider().TryGetContentType(path, out contentType))
            {
                contentType = "application/octet-stream";
            }
            return Results.File(path, contentType);
        }

        static async Task<JsonObject> ReadUsager(HttpRequest request)
        {
            try
            {
                JsonObject usager = await JsonNode.ParseAsync(request.Body) as JsonObject;
                return usager != null && Store.Text(usager, "UsagerGuid") != null ? usager : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The tables of data.json plus the deleted users, each a list of JSON records, behind
        /// one lock.
        /// </summary>
        sealed class Store
        {
            public const string Deleted = "DeletedUsagers";

            readonly object gate = new object();
            readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();

            public Store(string dataFile)
            {
                if (!File.Exists(dataFile))
                {
                    throw new FileNotFoundException("The server stand-in needs " + dataFile, dataFile);
                }
                JsonObject data = JsonNode.Parse(File.ReadAllText(dataFile)) as JsonObject ?? new JsonObject();
                foreach (string table in Tables)
                {
                    JsonArray records = data[table] as JsonArray ?? new JsonArray();
                    tables[table] = records.OfType<JsonObject>().Select(r => (JsonObject)r.DeepClone()).ToList();
                }
                tables[Deleted] = new List<JsonObject>();
            }

            public JsonArray Since(string table, long updateId)
            {
                lock (gate)
                {
                    return new JsonArray(tables[table].Where(r => Number(r, "UpdateId") > updateId).Select(r => r.DeepClone()).ToArray());
                }
            }

            public long MaxUpdateId(params string[] names)
            {
                lock (gate)
                {
                    return MaxUpdateIdLocked(names);
                }
            }

            public int RemovePlan(long planId)
            {
                lock (gate)
                {
                    return tables["Plans"].RemoveAll(p => Number(p, "PlanId") == planId);
                }
            }

            public long SaveUsager(JsonObject usager)
            {
                lock (gate)
                {
                    long updateId = MaxUpdateIdLocked("Usagers", Deleted) + 1;
                    usager["UpdateId"] = updateId;
                    usager["Action"] = "none";
                    usager["IsDirty"] = false;
                    List<JsonObject> usagers = tables["Usagers"];
                    int index = usagers.FindIndex(u => SameGuid(u, usager));
                    if (index >= 0)
                    {
                        usagers[index] = usager;
                    }
                    else
                    {
                        usagers.Add(usager);
                    }
                    return updateId;
                }
            }

            public long DeleteUsager(JsonObject usager)
            {
                lock (gate)
                {
                    long updateId = MaxUpdateIdLocked("Usagers", Deleted) + 1;
                    tables["Usagers"].RemoveAll(u => SameGuid(u, usager));
                    usager["UpdateId"] = updateId;
                    tables[Deleted].Add(usager);
                    return updateId;
                }
            }

            long MaxUpdateIdLocked(params string[] names)
            {
                return names.SelectMany(n => tables[n]).Select(r => Number(r, "UpdateId")).DefaultIfEmpty(0).Max();
            }

            static bool SameGuid(JsonObject a, JsonObject b)
            {
                return string.Equals(Text(a, "UsagerGuid"), Text(b, "UsagerGuid"), StringComparison.OrdinalIgnoreCase);
            }

            public static string Text(JsonObject record, string name)
            {
                JsonNode node = record[name];
                return node != null && node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : null;
            }

            /// <summary>
            /// A numeric field, written as a number or as text; 0 when absent or not a number.
            /// </summary>
            static long Number(JsonObject record, string name)
            {
                JsonNode node = record[name];
                if (node == null)
                {
                    return 0;
                }
                string text = node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
                decimal value;
                return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (long)value : 0;
            }
        }
    }
}
