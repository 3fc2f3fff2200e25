/*
 * Syncs the local store behind App.planRepository with a web server for Usager, Chantier,
 * TypeChantier, SousTypeChantier, Plan, Devis, Procedure, Rapport and Niveau records. Private
 * builders form each endpoint URL from Settings. Public fetchers send one GET or POST through a
 * short-lived HttpClient and map the JSON with Json.NET. The Update methods chain these calls:
 * where local edits exist they are pushed first, then server changes are pulled, and where a full
 * list is fetched, local rows missing from it are removed. Errors go to
 * App.masterPage.SetStatusMessage and become null, 0 or false rather than exceptions, and
 * MessagingCenter announces most finished updates.
 */
using DaldaNor.Helpers;
using DaldaNor.Interfaces;
using DaldaNor.Resx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Plugin.Settings;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;

namespace DaldaNor.Models
{
    /// <summary>
    /// Holds no fields; every method reads Settings and static App members. The Update methods call
    /// back through App.planManager rather than this, so they act on whichever instance App holds
    /// there.
    /// </summary>
    public class PlanManager
    {
        private string GetPlanURL()
        {
            try
            { 
                // The scheme is settled first, so the server setting must hold only host and
                // optional port or base path, never its own scheme.
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s"; 
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetViewBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                // Any exception is shown in the status bar and the builder yields null instead of
                // throwing; every builder below follows the same rule.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Same path as GetPlanURL, but the scheme is https in every case, whatever Settings.UseSSL
        /// holds.
        /// </summary>
        private string GetTestSSLURL()
        {
            try
            {
                string buildURLString = "";
                buildURLString += "http" + "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetViewBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Endpoint for Devis lists, using the same scheme rule as GetPlanURL; GetAllDevis adds the
        /// ?UpdateId= query.
        /// </summary>
        private string GetDevisURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetDevisBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Endpoint for Procedure lists; GetAllProcedures appends the update id to it.
        /// </summary>
        private string GetProceduresURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetProceduresBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Endpoint for Rapport lists; GetAllRapports appends the update id to it.
        /// </summary>
        private string GetRapportsURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetRapportsBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Usager endpoints sit under /NUsager rather than /NPlan; this one lists rows and takes
        /// ?UpdateId= from GetAllUsager.
        /// </summary>
        private string GetUsagerURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NUsager/GetUsagersBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Lists Usager rows deleted on the server; UpdateUsager uses the reply to remove the
        /// matching local rows.
        /// </summary>
        private string GetDeletedUsagersURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NUsager/GetDeletedUsagers";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Target of the JSON POST made by DeleteUsagerToServer. The query string carries no id;
        /// the row goes in the request body.
        /// </summary>
        private string GetDeleteUsagerURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NUsager/DeleteUsager";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Target of the JSON POST made by SaveUsagerToServer.
        /// </summary>
        private string GetSaveUsagerURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NUsager/SaveUsager";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Endpoint that answers with a single JSON integer, read by GetMaxIdUsagerToServer.
        /// </summary>
        private string GetMaxIdUsagerURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NUsager/GetMaxId";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Chantier list endpoint under /NChantier, queried with ?UpdateId= by GetAllChantier.
        /// </summary>
        private string GetChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NChantier/GetChantiersBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Lists Chantier rows deleted on the server since a given update id.
        /// </summary>
        private string GetDeletedChantiersURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NChantier/GetDeletedChantiers";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// POST target used by DeleteChantierToServer.
        /// </summary>
        private string GetDeleteChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NChantier/DeleteChantier";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// POST target used by SaveChantierToServer.
        /// </summary>
        private string GetSaveChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NChantier/SaveChantier";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// TypeChantier list endpoint under /NTypeChantier, queried with ?UpdateId=.
        /// </summary>
        private string GetTypeChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NTypeChantier/GetTypeChantiersBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Lists TypeChantier rows deleted on the server since a given update id.
        /// </summary>
        private string GetDeletedTypeChantiersURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NTypeChantier/GetDeletedTypeChantiers";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// POST target used by DeleteTypeChantierToServer.
        /// </summary>
        private string GetDeleteTypeChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NTypeChantier/DeleteTypeChantier";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// POST target used by SaveTypeChantierToServer.
        /// </summary>
        private string GetSaveTypeChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NTypeChantier/SaveTypeChantier";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// SousTypeChantier list endpoint under /NSousTypeChantier, queried with ?UpdateId=.
        /// </summary>
        private string GetSousTypeChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NSousTypeChantier/GetSousTypeChantiersBorne";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Lists SousTypeChantier rows deleted on the server since a given update id.
        /// </summary>
        private string GetDeletedSousTypeChantiersURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NSousTypeChantier/GetDeletedSousTypeChantiers";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// POST target used by DeleteSousTypeChantierToServer.
        /// </summary>
        private string GetDeleteSousTypeChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NSousTypeChantier/DeleteSousTypeChantier";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// POST target used by SaveSousTypeChantierToServer.
        /// </summary>
        private string GetSaveSousTypeChantierURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NSousTypeChantier/SaveSousTypeChantier";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Endpoint that RemovePlanFromMap calls with ?PlanId= appended.
        /// </summary>
        private string GetRemovePlanURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/RemovePlanFromMap";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Niveau list endpoint, under /NNiveauBDPLAN. Unlike the other list endpoints, it gets no
        /// update-id query, so GetAllNiveau always asks for the whole list.
        /// </summary>
        private string GetNiveauURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NNiveauBDPLAN/GetNiveaux";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }


        /// <summary>
        /// Endpoint that answers with the highest Niveau id as one JSON integer.
        /// </summary>
        private string GetMaxIdNiveauURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NNiveauBDPLAN/GetMaxId";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Highest-id endpoint for Devis, under /NPlan.
        /// </summary>
        private string GetMaxIdDevisURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetMaxIdDevis";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Highest-id endpoint for Procedure rows, under /NPlan.
        /// </summary>
        private string GetMaxIdProcedureURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetMaxIdProcedures";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Highest-id endpoint for Rapport rows, under /NPlan.
        /// </summary>
        private string GetMaxIdRapportURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetMaxIdRapports";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs the highest Niveau id and parses the body as a JSON int. A network failure, a
        /// non-success status or a body that is not an integer is reported and yields 0, so the
        /// caller sees the same value as a real 0.
        /// </summary>
        public async Task<int> GetMaxIdNiveauToServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetMaxIdNiveauURL();
                    // GetStringAsync throws on a non-success status, so only a 2xx body reaches
                    // the deserializer.
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<int>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Resolves strFilename inside LocalApplicationData/strFolder and reports whether the
        /// result stays in that folder. Example: "a.pdf" resolves to the base plus "a.pdf" and
        /// gives true. "../a.pdf" resolves one level up and gives false, and so does an absolute
        /// name, since Combine then drops the base. strPath is set even when false is returned, so
        /// only the return value says whether it may be used.
        /// </summary>
        private static bool TryGetLocalFilePath(string strFolder, string strFilename, out string strPath)
        {
            // Trimming and then adding one separator makes the base end in exactly one separator.
            // Without it, a sibling such as documents2 would pass the prefix test for documents.
            var strBase = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strFolder)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            strPath = Path.GetFullPath(Path.Combine(strBase, strFilename));
            // Ordinal comparison: no case or culture folding, so a path must match the base
            // exactly, character for character.
            return strPath.StartsWith(strBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hands back a new HttpClient on each call; nothing is kept on the instance, so disposing
        /// it is left to whoever receives it.
        /// </summary>
        HttpClient GetClient()
        {
            try
            {
                // Return the HttpClient object
                return new HttpClient();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// GETs the Usager rows for the given update id, sent as ?UpdateId=n, and deserializes the
        /// JSON array. A network error, a non-success status or bad JSON is reported and null is
        /// returned, not an empty list.
        /// </summary>
        public async Task<IEnumerable<Usager>> GetAllUsager(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetUsagerURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Usager>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Same shape as GetAllUsager, against the deleted-rows endpoint; its reply tells
        /// UpdateUsager which local rows to remove.
        /// </summary>
        public async Task<IEnumerable<Usager>> GetAllDeletedUsagers(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetDeletedUsagersURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Usager>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Two-way sync for Usager rows. Local edits and queued deletions go up first, then server
        /// deletions and changes since the starting update id come down. OnUpdateUsager is sent
        /// whether or not the server was reachable, so listeners refresh from local data in both
        /// cases.
        /// </summary>
        public async Task UpdateUsager()
        {
            try
            {
               // Read before the push, so both pulls below ask from the id that was local when the
               // method started.
               var intMaxUpdateId = App.planRepository.GetMaxIdUsager();
                // Trouver les usagers ayant des modifications locales pas encore transigées au serveur
                if (await App.IsServerReachable())
                {
                    // Pushes each row in App.arrUsagers whose Action is anything but "none".
                    // SaveUsagerToServer returns nothing, and Action is not reset here, whatever
                    // the outcome of the post.
                    foreach (var usager in App.arrUsagers)
                    {
                        if (usager.Action != "none")
                            await App.planManager.SaveUsagerToServer(usager);
                    }
                    // Loops over a ToList copy so rows can be removed from arrDeletedUsagers
                    // inside the loop. A row leaves the queue only when the server answers with a
                    // success status; otherwise it waits for the next run.
                    foreach (var usager in App.planRepository.arrDeletedUsagers.ToList())
                    {
                        if (await App.planManager.DeleteUsagerToServer(usager))
                            App.planRepository.arrDeletedUsagers.Remove(usager);
                    }
                    // Obtenir la liste des usagers modifier sur le serveur
                    var rslt1 = await App.planManager.GetAllDeletedUsagers(intMaxUpdateId);
                    // Only rows found locally by both UsagerGuid and UsagerId are deleted; server
                    // rows with no local match are skipped.
                    foreach (var usager in rslt1)
                    {
                        if (App.planRepository.GetUsager(usager.UsagerGuid, usager.UsagerId) != null)
                            App.planRepository.DeleteUsager(usager);
                    };

                    // Upsert: a row matched by UsagerGuid and UsagerId is overwritten with the
                    // server copy, and anything else is added as a new row.
                    var rslt = await App.planManager.GetAllUsager(intMaxUpdateId);
                    foreach (var usager in rslt)
                    {
                        if (App.planRepository.GetUsager(usager.UsagerGuid, usager.UsagerId) != null)
                            App.planRepository.SaveUsager(usager);
                        else
                            App.planRepository.AddNewUsager(usager);
                    };
                }
                MessagingCenter.Send<PlanManager>(this, "OnUpdateUsager");
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }
        /// <summary>
        /// POSTs the row as UTF-8 JSON to the save endpoint. The response status is not read, so
        /// only exceptions, such as no connection or a malformed URL, reach the status bar.
        /// </summary>
        public async Task SaveUsagerToServer(Usager usager)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // The fixed path parts hold no braces, so unless the server setting does,
                    // Format returns the URL unchanged before it becomes a Uri.
                    var uri = new Uri(string.Format(GetSaveUsagerURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(usager);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }
        /// <summary>
        /// POSTs the row as UTF-8 JSON to the delete endpoint and returns true only for a 2xx
        /// status. Exceptions are reported and give false, so the caller keeps the row queued.
        /// </summary>
        public async Task<bool> DeleteUsagerToServer(Usager usager)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetDeleteUsagerURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(usager);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                    // IsSuccessStatusCode covers the whole 200–299 range, so any 2xx reply counts
                    // as a completed delete.
                    return response.IsSuccessStatusCode;
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return false;
            };
        }

        /// <summary>
        /// GETs the highest Usager id as a JSON int; any failure is reported and gives 0.
        /// </summary>
        public async Task<int> GetMaxIdUsagerToServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetMaxIdUsagerURL();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<int>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// updateId is an int here, while the Usager and Chantier fetchers take a long. It is sent
        /// as ?UpdateId= in the same way, and null comes back on any failure.
        /// </summary>
        public async Task<IEnumerable<Plan>> GetAllPlan(int updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetPlanURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Plan>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Fetches Devis rows for an update id. UpdateDevis calls it once with the local max id to
        /// get changes, and once with 0 to get the list it compares against.
        /// </summary>
        public async Task<IEnumerable<Devis>> GetAllDevis(int updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetDevisURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Devis>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs the highest Devis id as a JSON int; any failure is reported and gives 0.
        /// </summary>
        public async Task<int> GetMaxIdDevisToServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetMaxIdDevisURL();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<int>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Pull-only sync for Devis rows and their files. App.arrDevis is filled from the
        /// repository up front, so it holds data even offline. Changes since the local max id are
        /// downloaded into documents, then local rows whose PlanId is absent from the update-id-0
        /// list are deleted with their files. The final cache refresh and OnUpdateDevis happen only
        /// when the server was reachable.
        /// </summary>
        public async Task UpdateDevis()
        {
            try
            {
                // Loaded before the reachability check, so an offline run still leaves the cache
                // matching the repository.
                App.arrDevis = App.planRepository.GetAllDevis();
                var maxId = App.planRepository.GetMaxIdDevis();
                if (await App.IsServerReachable())
                {
                    var rslt = await App.planManager.GetAllDevis(maxId);
                    int cpt = 0;
                    // A null from a failed GetAllDevis makes this foreach throw, and the outer
                    // catch then ends the whole update with a status message.
                    foreach (var plan in rslt)
                    {
                        if (App.planRepository.GetDevis(plan.PlanId) != null)
                        {
                            var p = App.planRepository.GetDevis(plan.PlanId);
                            // The old file is removed first because DownloadFile saves nothing
                            // when a file of that name already exists, so a same-named new version
                            // would otherwise never land. The path check keeps the delete inside
                            // documents.
                            if (TryGetLocalFilePath("documents", p.NomFichier, out var strOldPath))
                                File.Delete(strOldPath);
                            await App.planManager.DownloadFile(plan.NomFichier, "documents");
                            // The row is saved only if its file is now on disk. If the download
                            // failed, the repository keeps the previous row even though its old
                            // file was already deleted.
                            if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                App.planRepository.SaveDevis(plan);
                        }
                        else
                        {
                            await App.planManager.DownloadFile(plan.NomFichier, "documents");
                            // New rows follow the same rule: no file on disk, no row in the
                            // repository.
                            if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                App.planRepository.AddNewDevis(plan);
                        }
                        cpt++;
                        // Progress text is "Devis " plus the resource format filled with the
                        // running count and the total; after the third of ten rows it gets 3 and
                        // 10. rslt.Count() enumerates the result again on each pass.
                        App.masterPage.SetStatusMessage("Devis " + string.Format(AppResource.strDownloadProgress, cpt.ToString(), rslt.Count().ToString()), false);
                    };

                    // The reply for update id 0 is treated as the full set of ids still on the
                    // server. A null reply makes the Where below throw into the outer catch.
                    var rslt2 = await App.planManager.GetAllDevis(0);
                    // Rows still listed by the server are only written to the console; the rest
                    // are deleted from the repository, and their file is removed if its name
                    // resolves inside documents.
                    foreach (var item in App.planRepository.GetAllDevis())
                    {
                        if (rslt2.Where(itm => itm.PlanId == item.PlanId).Count() > 0)
                            Console.WriteLine(item.NomFichier);
                        else
                        {
                            App.planRepository.DeleteDevis(item);
                            if (TryGetLocalFilePath("documents", item.NomFichier, out var strItemPath))
                                File.Delete(strItemPath);
                        }
                    }
                    // The cache is reloaded after the prune, so it reflects additions, updates and
                    // deletions from this run.
                    App.arrDevis = App.planRepository.GetAllDevis();
                    MessagingCenter.Send<PlanManager>(this, "OnUpdateDevis");
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Fetches Procedure rows for an update id, with the same null-on-failure rule as the other
        /// list fetchers.
        /// </summary>
        public async Task<IEnumerable<Procedure>> GetAllProcedures(int updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetProceduresURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Procedure>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs the highest Procedure id as a JSON int; any failure is reported and gives 0.
        /// </summary>
        public async Task<int> GetMaxIdProcedureToServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetMaxIdProcedureURL();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<int>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Same flow as UpdateDevis, for Procedure rows: cache first, then changes since the local
        /// max id, then a prune against the update-id-0 list. It refreshes App.arrProcedures and
        /// sends OnUpdateProcedure only when the server was reachable.
        /// </summary>
        public async Task UpdateProcedures()
        {
            try
            {
                App.arrProcedures = App.planRepository.GetAllProcedures();
                var maxId = App.planRepository.GetMaxIdProcedure();
                if (await App.IsServerReachable())
                {
                    var rslt = await App.planManager.GetAllProcedures(maxId);
                    int cpt = 0;
                    foreach (var plan in rslt)
                    {
                        if (App.planRepository.GetProcedure(plan.PlanId) != null)
                        {
                            var p = App.planRepository.GetProcedure(plan.PlanId);
                            // Deleting before downloading lets a same-named file be replaced,
                            // since DownloadFile saves nothing over an existing file.
                            if (TryGetLocalFilePath("documents", p.NomFichier, out var strOldPath))
                                File.Delete(strOldPath);
                            await App.planManager.DownloadFile(plan.NomFichier, "documents");
                            if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                App.planRepository.SaveProcedure(plan);
                        }
                        else
                        {
                            await App.planManager.DownloadFile(plan.NomFichier, "documents");
                            if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                App.planRepository.AddNewProcedure(plan);
                        }
                        cpt++;
                        App.masterPage.SetStatusMessage("Procedures " + string.Format(AppResource.strDownloadProgress, cpt.ToString(), rslt.Count().ToString()), false);
                    };

                    // The full server list decides which local Procedure rows and files are
                    // removed.
                    var rslt2 = await App.planManager.GetAllProcedures(0);
                    foreach (var item in App.planRepository.GetAllProcedures())
                    {
                        if (rslt2.Where(itm => itm.PlanId == item.PlanId).Count() > 0)
                            Console.WriteLine(item.NomFichier);
                        else
                        {
                            App.planRepository.DeleteProcedure(item);
                            if (TryGetLocalFilePath("documents", item.NomFichier, out var strItemPath))
                                File.Delete(strItemPath);
                        }
                    }
                    App.arrProcedures = App.planRepository.GetAllProcedures();
                    MessagingCenter.Send<PlanManager>(this, "OnUpdateProcedure");
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Fetches Rapport rows for an update id, returning null on any failure.
        /// </summary>
        public async Task<IEnumerable<Rapport>> GetAllRapports(int updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetRapportsURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Rapport>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// GETs the highest Rapport id as a JSON int; any failure is reported and gives 0.
        /// </summary>
        public async Task<int> GetMaxIdRapportToServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetMaxIdRapportURL();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<int>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Same flow as UpdateDevis, for Rapport rows. It refreshes App.arrRapports and sends
        /// OnUpdateRapport, both only when the server was reachable.
        /// </summary>
        public async Task UpdateRapports()
        {
            try
            {
                App.arrRapports = App.planRepository.GetAllRapports();
                var maxId = App.planRepository.GetMaxIdRapport();
                if (await App.IsServerReachable())
                {
                    var rslt = await App.planManager.GetAllRapports(maxId);
                    int cpt = 0;
                    foreach (var plan in rslt)
                    {
                        if (App.planRepository.GetRapport(plan.PlanId) != null)
                        {
                            var p = App.planRepository.GetRapport(plan.PlanId);
                            if (TryGetLocalFilePath("documents", p.NomFichier, out var strOldPath))
                                File.Delete(strOldPath);
                            await App.planManager.DownloadFile(plan.NomFichier, "documents");
                            if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                App.planRepository.SaveRapport(plan);
                        }
                        else
                        {
                            await App.planManager.DownloadFile(plan.NomFichier, "documents");
                            if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                App.planRepository.AddNewRapport(plan);
                        }
                        cpt++;
                        // The progress prefix here is the literal "Reports ", not a resource
                        // string.
                        App.masterPage.SetStatusMessage("Reports " + string.Format(AppResource.strDownloadProgress, cpt.ToString(), rslt.Count().ToString()), false);
                    };

                    // Full server list for the prune; a local Rapport whose PlanId is missing from
                    // it loses both its row and its file.
                    var rslt2 = await App.planManager.GetAllRapports(0);
                    foreach (var item in App.planRepository.GetAllRapports())
                    {
                        if (rslt2.Where(itm => itm.PlanId == item.PlanId).Count() > 0)
                            Console.WriteLine(item.NomFichier);
                        else
                        {
                            App.planRepository.DeleteRapport(item);
                            if (TryGetLocalFilePath("documents", item.NomFichier, out var strItemPath))
                                File.Delete(strItemPath);
                        }
                    }
                    App.arrRapports = App.planRepository.GetAllRapports();
                    MessagingCenter.Send<PlanManager>(this, "OnUpdateRapport");
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Asks the server by GET to take the plan off the map, passing its PlanId in the query.
        /// Local data is not changed here, and failures are only reported.
        /// </summary>
        public async Task RemovePlanFromMap(Plan plan)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetRemovePlanURL() + "?PlanId=" + plan.PlanId.ToString();
                    var content = await client.GetStringAsync(uri);
                    // The reply must parse as a JSON int or the catch reports it, but the parsed
                    // value is not used.
                    var result = JsonConvert.DeserializeObject<int>(content);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }
        /// <summary>
        /// Highest-id endpoint for plans, under /NPlan.
        /// </summary>
        private string GetMaxIdPlanURL()
        {
            try
            {
                string buildURLString = "http"; if (Settings.UseSSL) buildURLString += "s";
                buildURLString += "://" + Settings.ServerURL;
                buildURLString += "/NPlan/GetMaxId";
                return buildURLString;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// GETs the highest plan id as a JSON int; any failure is reported and gives 0.
        /// </summary>
        public async Task<int> GetMaxIdPlanToServer()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetMaxIdPlanURL();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<int>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Pull-only sync for plans that returns the repository's plan list afterwards. Server work
        /// sits in its own try, so a failure there is reported with the strFailedRetreiveData text
        /// while the method still reloads, returns local plans and sends OnUpdatePlan, offline too.
        /// Only an error outside those blocks returns null.
        /// </summary>
        public async Task<List<Plan>> UpdatePlan()
        {
            try
            {
                // Loaded up front so it can serve as the list returned if the final reload fails.
                List<Plan> tblPlans = App.planRepository.GetAllPlan();
                var maxId = App.planRepository.GetMaxIdPlan();

                if (await App.IsServerReachable())
                {
                    try
                    {
                        var rslt = await App.planManager.GetAllPlan(maxId);
                        int cpt = 0;
                        foreach (var plan in rslt)
                        {
                            if (App.planRepository.GetPlan(plan.PlanId) != null)
                            {
                                var p = App.planRepository.GetPlan(plan.PlanId);
                                // Unlike the other document syncs, a failed delete of the old file
                                // skips this plan entirely: no download, no save, and the progress
                                // counter is not advanced for it.
                                if (TryGetLocalFilePath("documents", p.NomFichier, out var strPlanPath))
                                {
                                    try
                                    {
                                        File.Delete(strPlanPath);
                                    }
                                    catch (Exception ex)
                                    {
                                        // l'ancien fichier reste: le plan attend la prochaine mise à jour
                                        App.masterPage.SetStatusMessage(ex.Message, true, ex);
                                        continue;
                                    }
                                }
                                // Downloads the new file, then saves the row only when that file
                                // is on disk.
                                await App.planManager.DownloadFile(plan.NomFichier, "documents");
                                if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                    App.planRepository.SavePlan(plan);
                            }
                            else
                            {
                                await App.planManager.DownloadFile(plan.NomFichier, "documents");
                                if (TryGetLocalFilePath("documents", plan.NomFichier, out var strNewPath) && File.Exists(strNewPath))
                                    App.planRepository.AddNewPlan(plan);
                            }
                            // Counts only plans that got past the delete step, so the shown count
                            // can trail the total.
                            cpt++;
                            App.masterPage.SetStatusMessage("Plans " + string.Format(AppResource.strDownloadProgress, cpt.ToString(), rslt.Count().ToString()), false);
                        };

                        // The update-id-0 list is the reference for pruning local plans the server
                        // no longer has.
                        var rslt2 = await App.planManager.GetAllPlan(0);
                        foreach(var item in App.planRepository.GetAllPlan())
                        {
                            if (rslt2.Where(itm => itm.PlanId == item.PlanId).Count() > 0)
                                Console.WriteLine(item.NomFichier);
                            else
                            {
                                App.planRepository.DeletePlan(item);
                                if (TryGetLocalFilePath("documents", item.NomFichier, out var strPlanPath))
                                {
                                    // Delete errors are ignored here: the row is already gone from
                                    // the repository, so a file that cannot be deleted simply
                                    // stays on disk.
                                    try
                                    {
                                        File.Delete(strPlanPath);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Covers any failure in the fetch, download or prune steps, including a
                        // null list from GetAllPlan. Work done before the failure is kept.
                        App.masterPage.SetStatusMessage(string.Format(AppResource.strFailedRetreiveData, ex.Message), true, ex);
                    }
                }
                try
                {
                    // Reloaded after the sync so the returned list and listeners of OnUpdatePlan
                    // see this run's changes.
                    tblPlans = App.planRepository.GetAllPlan();
                    MessagingCenter.Send<PlanManager>(this, "OnUpdatePlan");

                    return tblPlans;
                }
                catch (Exception ex)
                {
                    App.masterPage.SetStatusMessage(string.Format(AppResource.strFailedRetreiveData, ex.Message), true, ex);
                    // Falls back to the list read at the start, which does not include changes
                    // made during this run.
                    return tblPlans;
                }
            }
            catch (Exception ex)
            {
                // Reached only if an error escapes the blocks above, for example from the first
                // repository read.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }



        /// <summary>
        /// GETs the full Niveau list; there is no update-id filter. Returns null on any failure.
        /// </summary>
        public async Task<IEnumerable<Niveau>> GetAllNiveau()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetNiveauURL();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Niveau>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Syncs Niveau rows and turns them into menu items sorted by DisplayOrder. Online, the
        /// full server list is upserted by NiveauId, new levels trigger a map refresh, and a second
        /// full fetch drives deletion of local rows the server lacks. Offline, items are built from
        /// local rows alone. OnUpdateNiveau is sent before the list is returned.
        /// </summary>
        public async Task<List<MasterPageNiveauItem>> UpdateNiveau()
        {
            try
            {
                List<Niveau> tblNiveaux = App.planRepository.GetAllNiveau();
                var tbllstNiveau = new List<MasterPageNiveauItem>();

                // Get All niveaux from server
                if (await App.IsServerReachable())
                {
                    var rslt = await App.planManager.GetAllNiveau();
                    int cpt = 0;
                    foreach (var item in rslt)
                    {
                        // Existing levels are overwritten with the server copy; only new ones lead
                        // to a map refresh.
                        if (App.planRepository.GetNiveau(item.NiveauId) != null)
                        {
                            var p = App.planRepository.GetNiveau(item.NiveauId);
                            App.planRepository.SaveNiveau(item);
                        }
                        else
                        {
                            App.planRepository.AddNewNiveau(item);
                            // Reachability is checked again for each new level, and only then is
                            // RefreshMap called with Code + ".jpg" as the map file name.
                            if (await App.IsServerReachable())
                            {
                                App.masterPage.RefreshMap(item.Code + ".jpg");
                            }
                        }
                        cpt++;
                        App.masterPage.SetStatusMessage("Cartes " + string.Format(AppResource.strDownloadProgress, cpt.ToString(), rslt.Count().ToString()), false);
                    };

                    // A second full fetch, separate from the first, decides deletions; the
                    // Description of each kept row is only logged.
                    var rslt2 = await App.planManager.GetAllNiveau();
                    foreach (var item in App.planRepository.GetAllNiveau())
                    {
                        if (rslt2.Where(itm => itm.NiveauId == item.NiveauId).Count() > 0)
                            Console.WriteLine(item.Description);
                        else
                        {
                            App.planRepository.DeleteNiveau(item);
                        }
                    }

                    tblNiveaux = App.planRepository.GetAllNiveau();
                }

                foreach (var item in tblNiveaux)
                {
                    tbllstNiveau.Add(new MasterPageNiveauItem(item.Description, "todo.png", item.NiveauId, item.Code + ".jpg", int.Parse(App.GetExtendedProperties(item, "DisplayOrder", "0")), (App.GetExtendedProperties(item, "Display", "1") == "0" ? false : true)));
                }

                MessagingCenter.Send<PlanManager>(this, "OnUpdateNiveau");
                // OrderBy is stable, so levels with equal DisplayOrder keep repository order;
                // orders 2, 0, 2 give the 0 item first, then the two 2s as listed.
                return tbllstNiveau.OrderBy(i => i.DisplayOrder).ToList();

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }
        /// <summary>
        /// Fetches one file into LocalApplicationData/strDestination through the platform
        /// IDependency.SaveFile service. It returns the response stream when it saved, or null when
        /// it did not. The Update methods in this class ignore the stream and check the disk
        /// instead.
        /// </summary>
        public async Task<Stream> DownloadFile(string strFilename, string strDestination)
        {
            try
            {
                    // Rejects names that would resolve outside the destination folder before any
                    // folder or network work.
                    if (!TryGetLocalFilePath(strDestination, strFilename, out _))
                        return null;
                    string strFilePath = "";
                    // Only "documents" and "cartes" get a URL from Settings.GetFileURL; any other
                    // destination leaves the path empty.
                    switch (strDestination)
                    {
                        case "documents":
                            strFilePath = Settings.GetFileURL(strFilename, strDestination);

                            break;
                        case "cartes":
                            strFilePath = Settings.GetFileURL(strFilename, strDestination);

                            break;
                    }
                    // Both local folders are created on every call, whatever the destination.
                    if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents")))
                    {
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "documents"));
                    }
                    if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes")))
                    {
                        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes"));
                    }

                    // Maps are fetched only once: an existing file under cartes ends the call with
                    // null before any request.
                    if ((strDestination == "cartes") && (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cartes", strFilename))))
                        return null;

                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(strFilePath);
                    // A 302 is followed with a second GET to the Location header. This branch
                    // calls SaveFile without the file-exists check the other branch makes.
                    if (response.StatusCode == System.Net.HttpStatusCode.Found)
                    {
                        var reponse1 = await (await client.GetAsync(response.Headers.Location.AbsoluteUri)).Content.ReadAsStreamAsync();
                        DependencyService.Get<IDependency>().SaveFile(reponse1, strFilename, strDestination);
                        return reponse1;
                    }
                    else
                    {
                        // EnsureSuccessStatusCode throws for any other non-2xx status, which the
                        // catch turns into null. If the target file already exists, the body is
                        // read but nothing is written and null is returned; this is why the Update
                        // methods delete the old file before downloading.
                        var result = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
                        if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), strDestination, strFilename)))
                            return null;
                        DependencyService.Get<IDependency>().SaveFile(result, strFilename, strDestination);
                        return result;
                    }
                }
            
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs Chantier rows changed since the given update id, returning null on any failure.
        /// </summary>
        public async Task<IEnumerable<Chantier>> GetAllChantier(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetChantierURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Chantier>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs Chantier rows deleted on the server since the given update id, returning null on
        /// any failure.
        /// </summary>
        public async Task<IEnumerable<Chantier>> GetAllDeletedChantiers(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetDeletedChantiersURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<Chantier>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Two-way sync for Chantier rows, shaped like UpdateUsager with three differences. The
        /// starting id is the largest UpdateId among local rows, server deletions are applied
        /// without first checking that the row exists locally, and upserts match on ChantierGuid
        /// alone. No MessagingCenter message is sent.
        /// </summary>
        public async Task UpdateChantier()
        {
            try
            {
                var tblChantierx = App.planRepository.GetAllChantier();
                // Local UpdateIds 4, 9 and 7 give 9; an empty table leaves 0, which asks the
                // server from the lowest id.
                long intMaxUpdateId = 0;
                foreach (var x in tblChantierx)
                {
                    if (x.UpdateId > intMaxUpdateId)
                        intMaxUpdateId = x.UpdateId;
                }
                // Trouver les chantier ayant des modifications locales pas encore transigées au serveur
                if (await App.IsServerReachable())
                {
                    // The rows pushed are the repository list read above, not an App-level cache
                    // as in UpdateUsager.
                    foreach (var chantier in tblChantierx)
                    {
                        if (chantier.Action != "none")
                            await App.planManager.SaveChantierToServer(chantier);
                    }
                    foreach (var chantier in App.planRepository.arrDeletedChantiers.ToList())
                    {
                        if (await App.planManager.DeleteChantierToServer(chantier))
                            App.planRepository.arrDeletedChantiers.Remove(chantier);
                    }

                    // Obtenir la liste des chantiers modifier sur le serveur
                    var rslt1 = await App.planManager.GetAllDeletedChantiers(intMaxUpdateId);
                    // Every row the server reports as deleted is passed to the repository, whether
                    // or not it exists locally.
                    foreach (var chantier in rslt1)
                    {
                        App.planRepository.DeleteChantier(chantier);
                    };

                    var rslt = await App.planManager.GetAllChantier(intMaxUpdateId);
                    foreach (var chantier in rslt)
                    {
                        // Upsert keyed on ChantierGuid: an existing row is overwritten, anything
                        // else is added.
                        if (App.planRepository.GetChantier(chantier.ChantierGuid) != null)
                            App.planRepository.SaveChantier(chantier);
                        else
                            App.planRepository.AddNewChantier(chantier);
                    };
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }
        /// <summary>
        /// POSTs the Chantier as UTF-8 JSON to the save endpoint; the response status is not read,
        /// so only exceptions are reported.
        /// </summary>
        public async Task SaveChantierToServer(Chantier chantier)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetSaveChantierURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(chantier);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }

        /// <summary>
        /// POSTs the Chantier as JSON to the delete endpoint and returns true only for a 2xx
        /// status, which is the only case where UpdateChantier drops it from the pending queue.
        /// </summary>
        public async Task<bool> DeleteChantierToServer(Chantier chantier)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetDeleteChantierURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(chantier);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                    return response.IsSuccessStatusCode;
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return false;
            };
        }
        /// <summary>
        /// GETs TypeChantier rows changed since the given update id, returning null on any failure.
        /// </summary>
        public async Task<IEnumerable<TypeChantier>> GetAllTypeChantier(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetTypeChantierURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<TypeChantier>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs TypeChantier rows deleted on the server since the given update id, returning null
        /// on any failure.
        /// </summary>
        public async Task<IEnumerable<TypeChantier>> GetAllDeletedTypeChantiers(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetDeletedTypeChantiersURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<TypeChantier>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as UpdateChantier, for TypeChantier rows keyed on TypeChantierGuid: push edits
        /// and queued deletions, then apply server deletions and upserts since the largest local
        /// UpdateId. No message is sent at the end.
        /// </summary>
        public async Task UpdateTypeChantier()
        {
            try
            {
                // This one list provides both the starting update id and the rows checked for
                // pending edits.
                var tblTypeChantierx = App.planRepository.GetAllTypeChantier(false);
                long intMaxUpdateId = 0;
                foreach (var x in tblTypeChantierx)
                {
                    if (x.UpdateId > intMaxUpdateId)
                        intMaxUpdateId = x.UpdateId;
                }
                // Trouver les TypeChantier ayant des modifications locales pas encore transigées au serveur
                if (await App.IsServerReachable())
                {
                    foreach (var typechantier in tblTypeChantierx)
                    {
                        if (typechantier.Action != "none")
                            await App.planManager.SaveTypeChantierToServer(typechantier);
                    }
                    foreach (var typechantier in App.planRepository.arrDeletedTypeChantiers.ToList())
                    {
                        if (await App.planManager.DeleteTypeChantierToServer(typechantier))
                            App.planRepository.arrDeletedTypeChantiers.Remove(typechantier);
                    }

                    // Obtenir la liste des TypeChantiers modifier sur le serveur
                    var rslt1 = await App.planManager.GetAllDeletedTypeChantiers(intMaxUpdateId);
                    // Server deletions are applied without a local existence check, as in
                    // UpdateChantier.
                    foreach (var typechantier in rslt1)
                    {
                        App.planRepository.DeleteTypeChantier(typechantier);
                    };

                    var rslt = await App.planManager.GetAllTypeChantier(intMaxUpdateId);
                    foreach (var typechantier in rslt)
                    {
                        if (App.planRepository.GetTypeChantier(typechantier.TypeChantierGuid) != null)
                            App.planRepository.SaveTypeChantier(typechantier);
                        else
                            App.planRepository.AddNewTypeChantier(typechantier);
                    };
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }
        /// <summary>
        /// POSTs the TypeChantier as UTF-8 JSON; the response status is not read, so only
        /// exceptions are reported.
        /// </summary>
        public async Task SaveTypeChantierToServer(TypeChantier typechantier)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetSaveTypeChantierURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(typechantier);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }

        /// <summary>
        /// POSTs the TypeChantier to the delete endpoint and returns true only for a 2xx status, so
        /// a failed delete stays queued in arrDeletedTypeChantiers.
        /// </summary>
        public async Task<bool> DeleteTypeChantierToServer(TypeChantier typechantier)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetDeleteTypeChantierURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(typechantier);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                    return response.IsSuccessStatusCode;
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return false;
            };
        }

        /// <summary>
        /// GETs SousTypeChantier rows changed since the given update id, returning null on any
        /// failure.
        /// </summary>
        public async Task<IEnumerable<SousTypeChantier>> GetAllSousTypeChantier(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetSousTypeChantierURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<SousTypeChantier>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// GETs SousTypeChantier rows deleted on the server since the given update id, returning
        /// null on any failure.
        /// </summary>
        public async Task<IEnumerable<SousTypeChantier>> GetAllDeletedSousTypeChantiers(long updateId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = GetDeletedSousTypeChantiersURL() + "?UpdateId=" + updateId.ToString();
                    var content = await client.GetStringAsync(uri);
                    var result = JsonConvert.DeserializeObject<IEnumerable<SousTypeChantier>>(content);
                    return result;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Same flow as UpdateChantier, for SousTypeChantier rows keyed on SousTypeChantierGuid.
        /// The starting id is the largest UpdateId in the list read with
        /// GetAllSousTypeChantier(false), or 0 when it is empty.
        /// </summary>
        public async Task UpdateSousTypeChantier()
        {
            try
            {
                var tblSousTypeChantierx = App.planRepository.GetAllSousTypeChantier(false);
                long intMaxUpdateId = 0;
                foreach (var x in tblSousTypeChantierx)
                {
                    if (x.UpdateId > intMaxUpdateId)
                        intMaxUpdateId = x.UpdateId;
                }
                // Trouver les SousTypeChantier ayant des modifications locales pas encore transigées au serveur
                if (await App.IsServerReachable())
                {
                    foreach (var soustypechantier in tblSousTypeChantierx)
                    {
                        if (soustypechantier.Action != "none")
                            await App.planManager.SaveSousTypeChantierToServer(soustypechantier);
                    }
                    foreach (var soustypechantier in App.planRepository.arrDeletedSousTypeChantiers.ToList())
                    {
                        if (await App.planManager.DeleteSousTypeChantierToServer(soustypechantier))
                            App.planRepository.arrDeletedSousTypeChantiers.Remove(soustypechantier);
                    }

                    // Obtenir la liste des SousTypeChantiers modifier sur le serveur
                    var rslt1 = await App.planManager.GetAllDeletedSousTypeChantiers(intMaxUpdateId);
                    foreach (var soustypechantier in rslt1)
                    {
                        // Each reported deletion goes straight to the repository, with no check
                        // that the row exists locally.
                        App.planRepository.DeleteSousTypeChantier(soustypechantier);
                    };

                    var rslt = await App.planManager.GetAllSousTypeChantier(intMaxUpdateId);
                    foreach (var soustypechantier in rslt)
                    {
                        // Upsert keyed on SousTypeChantierGuid: an existing row is overwritten,
                        // anything else is added.
                        if (App.planRepository.GetSousTypeChantier(soustypechantier.SousTypeChantierGuid) != null)
                            App.planRepository.SaveSousTypeChantier(soustypechantier);
                        else
                            App.planRepository.AddNewSousTypeChantier(soustypechantier);
                    };
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }
        /// <summary>
        /// POSTs the SousTypeChantier as UTF-8 JSON; the response status is not read, so only
        /// exceptions are reported.
        /// </summary>
        public async Task SaveSousTypeChantierToServer(SousTypeChantier soustypechantier)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetSaveSousTypeChantierURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(soustypechantier);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            };
        }

        /// <summary>
        /// POSTs the SousTypeChantier to the delete endpoint and returns true only for a 2xx
        /// status; exceptions give false, so the row stays queued.
        /// </summary>
        public async Task<bool> DeleteSousTypeChantierToServer(SousTypeChantier soustypechantier)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new Uri(string.Format(GetDeleteSousTypeChantierURL(), string.Empty));
                    var json = JsonConvert.SerializeObject(soustypechantier);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(uri, content);
                    return response.IsSuccessStatusCode;
                };
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return false;
            };
        }

    }
}
