/*
 * Keeps one sqlite-net connection to a local database file and gives the app insert, upsert,
 * lookup, update, delete and list operations over the Plan, Niveau, Usager, Devis, Rapport,
 * Procedure, Chantier, TypeChantier and SousTypeChantier tables. The constructor opens the file
 * and brings the schema up to date through CreateTables, which ResetData also calls after emptying
 * every table. Most methods nest two try blocks: a failing query or insert is turned into a
 * StatusMessage text or a null result, while anything escaping that goes to
 * App.masterPage.SetStatusMessage and becomes null, 0 or an empty collection. The GetMaxId helpers
 * read the highest UpdateId stored per table, 0 when the table is empty.
 */
using SQLite;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using DaldaNor.Models;


namespace DaldaNor
{
    /// <summary>
    /// Every method works through the single Conn opened in the constructor, and the add and list
    /// methods also write the shared StatusMessage, so a caller must read StatusMessage right after
    /// the call it wants to inspect, before another call overwrites it.
    /// </summary>
    public class PlanRepository
    {
        // Status Message
        public string StatusMessage { get; set; }
        /// <summary>
        /// Assigned only in the constructor; if opening the file raised SQLiteException it stays
        /// null, and every later call then fails inside its own try block and returns its fallback
        /// value.
        /// </summary>
        public SQLiteConnection Conn { get; }

        /// <summary>
        /// Filled by DeleteUsager before it deletes, so an item is listed even when the delete then
        /// throws or removes no row; the list grows for the life of the repository and is never
        /// emptied here.
        /// </summary>
        public List<Usager> arrDeletedUsagers = new List<Usager>();
        public List<Chantier> arrDeletedChantiers = new List<Chantier>();
        public List<TypeChantier> arrDeletedTypeChantiers = new List<TypeChantier>();
        public List<SousTypeChantier> arrDeletedSousTypeChantiers = new List<SousTypeChantier>();

        /// <summary>
        /// Opens the database, runs CreateTables, creates the Procedure table if sqlite_master
        /// lacks a table named Procedures, then adds a Properties column to Niveaux. Once that
        /// column exists, SQLite rejects the ALTER TABLE with a duplicate-column error; that
        /// SQLiteException lands in the empty catch, so the constructor finishes quietly on every
        /// start after the first. Any other exception type is reported through the master page
        /// instead.
        /// </summary>
        public PlanRepository(string dbPath)
        {
            try
            {
                // The second argument of the sqlite-net constructor asks for DateTime values to be
                // stored as ticks; the connection is created before any table call because every
                // later step uses Conn.
                Conn = new SQLiteConnection(dbPath, true);

                // Users Database creation: CreateTable adds the tables and columns an older
                // database lacks
                CreateTables();

                // Procedure Table creation 
                if (!TableExists("Procedures", Conn))
                {
                    // Reached only when TableExists finds no table with that exact name, including
                    // the case where TableExists itself failed and returned false.
                    Conn.CreateTable<Procedure>();
                    
                }

                //alter table modification for bug fix
                Conn.Execute("ALTER TABLE Niveaux ADD COLUMN Properties TEXT");


            }
            catch (SQLiteException)
            {
            }
            catch (Exception ex)
            {
                // SQLiteException is handled by the empty catch above, so only other exception
                // types get here, for example a failure raised outside the database layer.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Checks sqlite_master for a table with exactly this name and returns true for one row and
        /// false for none. More than one row is treated as an error, which is reported and also
        /// returns false, as does any failure of the query itself, so false means either missing or
        /// unknown.
        /// </summary>
        public static bool TableExists(string tableName, SQLiteConnection connection)
        {
            try
            {
                // The mapping only gives Query a row type to materialise; the rows it yields are
                // counted, never read.
                var cmd = new TableMapping(typeof(SqlDbType), CreateFlags.None);
                // The name is passed as a bound parameter, not pasted into the SQL, so a name
                // containing quotes is matched literally.
                var list = connection.Query(cmd, "SELECT * FROM sqlite_master WHERE type = 'table' AND name = ?", tableName);
                int x = list.Count;
                // Example: sqlite_master has one row for Plans, so x is 1 and the result is true;
                // for a name with no table, x is 0 and the result is false.
                if (x == 0)
                    return false;
                else if (x == 1)
                    return true;
                else
                    throw new Exception("More than one table by the name of " + tableName + " exists in the database.");
            }
            catch (Exception ex)
            {
                // Reached for the duplicate-name case thrown above and for any query failure such
                // as a null connection; both report and then answer false.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return false;
            }
        }

        /// <summary>
        /// Empties all nine tables and re-runs CreateTables, but only while App.IsConnected is true
        /// and the Plans table exists; otherwise it does nothing. The deletes run one after another
        /// with no transaction, so an exception part way leaves the earlier tables emptied, the
        /// later ones untouched and CreateTables skipped.
        /// </summary>
        public void ResetData()
        {
            try
            { 

                // Example: offline, App.IsConnected is false and the short-circuit skips
                // TableExists, so no row is deleted; online with no Plans table, TableExists
                // returns false and again nothing is deleted.
                if (App.IsConnected && TableExists("Plans", Conn))
                {
                    // delete all plans
                    Conn.DeleteAll<Plan>();

                    // delete levels
                    Conn.DeleteAll<Niveau>();

                    //delete usagers
                    Conn.DeleteAll<Usager>();

                    //delete devis
                    Conn.DeleteAll<Devis>();

                    // delete procedures
                    Conn.DeleteAll<Procedure>();

                    // delete rapports
                    Conn.DeleteAll<Rapport>();

                    // delete chantiers from Data.db
                    Conn.DeleteAll<Chantier>();

                    // delete TypeChantiers from Data.db
                    Conn.DeleteAll<TypeChantier>();

                    // delete SousTypeChantiers from Data.db
                    Conn.DeleteAll<SousTypeChantier>();

                    // DeleteAll removes rows but keeps the tables, so this call does not recreate
                    // them; it re-applies each model's mapping to the existing tables.
                    CreateTables();
                }

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Calls CreateTable for each of the nine models in a fixed order; sqlite-net creates a
        /// missing table and adds columns the model has but the table lacks. A throw stops the
        /// sequence, so the models after the failing one are left unprocessed and the error is
        /// reported.
        /// </summary>
        void CreateTables()
        {
            try
            {
                Conn.CreateTable<Plan>();
                Conn.CreateTable<Niveau>();
                Conn.CreateTable<Usager>();
                Conn.CreateTable<Devis>();
                Conn.CreateTable<Procedure>();
                Conn.CreateTable<Rapport>();
                Conn.CreateTable<Chantier>();
                Conn.CreateTable<TypeChantier>();
                Conn.CreateTable<SousTypeChantier>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Upserts a Usager keyed on UsagerGuid: when no row has that GUID (compared after
        /// upper-casing both sides) the item is inserted, otherwise Conn.Update rewrites the row
        /// selected by the model's primary key. Either way StatusMessage receives the same success
        /// text with the returned row count and Nom.
        /// </summary>
        public void AddNewUsager(Models.Usager UsagerItem)
        {
            try
            {
                int result = 0;
                try
                {
                    // Upper-casing both sides makes the lookup case-insensitive, so "ab12" and
                    // "AB12" count as the same GUID; a null UsagerGuid on the item throws here and
                    // goes to the inner catch.
                    Usager Exist = Conn.Table<Usager>().Where(i => i.UsagerGuid.ToUpper() == UsagerItem.UsagerGuid.ToUpper()).FirstOrDefault();
                    // il n'existe pas, nouvel enregistrement
                    if (Exist == null)
                    {
                        // insérer nouvel usager
                        result = Conn.Insert(UsagerItem);

                        // result is the count sqlite-net reports for the insert, normally 1,
                        // placed into the strRecordAdded format together with Nom.
                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, UsagerItem.Nom);
                    }
                    else
                    {
                        // existe deja, update
                        result = Conn.Update(UsagerItem);
                        // The update branch reuses the strRecordAdded text, so StatusMessage does
                        // not say whether an insert or an update happened; a result of 0 means no
                        // row matched the item's primary key.
                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, UsagerItem.Nom);
                    }
                }
                catch (Exception ex)
                {
                    // Insert, update or lookup failures end here; the error text goes only to
                    // StatusMessage and nothing is shown on the master page.
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, UsagerItem.Nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Only reached when building the error text above throws, since every database
                // step is inside the inner try.
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Builds a new Usager from the arguments and inserts it directly, with no GUID lookup
        /// first, unlike the overload that takes a model. The usagerid argument does not reach the
        /// row; UsagerId is always set to 0. A failing insert, for example a constraint conflict,
        /// is reported only through StatusMessage.
        /// </summary>
        public void AddNewUsager(string usagerguid, int usagerid, string nom, string email, string hash, int updateid, string action)
        {
            try
            {
                int result = 0;
                try
                {
                    Usager newItem = new Usager
                    {
                        UsagerGuid = usagerguid,
                        UsagerId = 0,                   // identity column, int autoincrement, id for mobile load
                        Nom = nom,
                        Email = email,
                        Hash = hash,
                        UpdateId = updateid,
                        Action = action
                    };

                    // Runs without checking for an existing GUID, so repeated calls with the same
                    // usagerguid each attempt a new row.
                    result = Conn.Insert(newItem);
                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, nom);
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Finds a Usager by GUID, compared after upper-casing both sides; the id argument plays no
        /// part in the query. Returns null when nothing matches, when the query fails, or when the
        /// outer catch reports an error.
        /// </summary>
        public Usager GetUsager(string guid, int id)
        {
            try
            {
                Usager usager;
                try
                {
                    // FirstOrDefault yields null for no match; if several rows share a GUID, the
                    // first one sqlite-net returns is used.
                    usager = Conn.Table<Usager>().Where(i => i.UsagerGuid.ToUpper() == guid.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    usager = null;
                }
                return usager;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Finds a Usager by e-mail address, case-insensitively, and returns null when none
        /// matches.
        /// </summary>
        public Usager GetUsager(string email)
        {
            try
            {
                Usager usager;
                try
                {
                    // First throws when no row matches; the catch below turns that into null, so
                    // callers see null both for no match and for a query error.
                    usager = Conn.Table<Usager>().Where(i => i.Email.ToUpper() == email.ToUpper()).First();
                }
                catch (Exception)
                {
                    usager = null;
                }
                return usager;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the item's columns over the row with its primary key and returns the number of
        /// rows changed: 1 on success, 0 when no row matched or when an exception was reported.
        /// </summary>
        public int SaveUsager(Usager item)
        {
            try
            {
                // Passing typeof(Usager) makes sqlite-net use the Usager mapping explicitly
                // instead of the item's runtime type.
                return Conn.Update(item, typeof(Usager));
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Records the item in arrDeletedUsagers, then deletes it by primary key and returns the
        /// rows removed; 0 covers both a missing row and a reported error.
        /// </summary>
        public int DeleteUsager(Usager item)
        {
            try
            {
                // Added before the delete, so the list also holds items whose delete failed or
                // removed nothing.
                arrDeletedUsagers.Add(item);
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Copies every Usager row into a new ObservableCollection. A failing query sets
        /// StatusMessage and yields an empty collection; only a failure outside the inner try
        /// returns null, so callers must handle both an empty collection and null.
        /// </summary>
        public ObservableCollection<Usager> GetAllUsager()
        {
            try
            {
                ObservableCollection<Usager> items = new ObservableCollection<Usager>();

                try
                {
                    // ToList runs the query once and materialises all rows before the loop adds
                    // them, so the collection has the table's row order as sqlite-net returns it.
                    foreach (var Usager in Conn.Table<Usager>().ToList())
                    {
                        items.Add(Usager);
                    }
                    return items;
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                // Reached only after the inner catch, so an empty result here can mean either an
                // empty table or a failed query; StatusMessage tells them apart.
                return new ObservableCollection<Models.Usager>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                // Unlike the inner failure path, this returns null rather than an empty
                // collection.
                return null;
            }
        }

        /// <summary>
        /// Returns the largest UpdateId among Usager rows, or 0 for an empty table or a failed
        /// query. Example: rows with UpdateId 3, 7 and 5 sort as 7, 5, 3, so 7 is returned.
        /// </summary>
        public int GetMaxIdUsager()
        {
            try
            {
                Usager usager;

                try
                {
                    // Sorting descending and taking the first row gives the maximum without
                    // loading the whole table into memory.
                    usager = Conn.Table<Usager>().OrderByDescending(p => p.UpdateId).FirstOrDefault();
                }
                catch (Exception)
                {
                    usager = null;
                }

                if (usager == null)
                {
                    return 0;
                }
                else
                {
                    return usager.UpdateId;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Upserts a Chantier keyed on ChantierGuid with the same flow as the Usager model
        /// overload: case-insensitive GUID lookup, insert when absent, primary-key update when
        /// present, and the strRecordAdded text with Description in both cases.
        /// </summary>
        public void AddNewChantier(Models.Chantier ChantierItem)
        {
            try
            {
                int result = 0;
                try
                {
                    // A null ChantierGuid on the item throws here and is reported through
                    // StatusMessage, so neither insert nor update happens.
                    Chantier Exist = Conn.Table<Chantier>().Where(i => i.ChantierGuid.ToUpper() == ChantierItem.ChantierGuid.ToUpper()).FirstOrDefault();
                    // il n'existe pas, nouvel enregistrement
                    if (Exist == null)
                    {
                        // insérer nouveau chantier
                        result = Conn.Insert(ChantierItem);

                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, ChantierItem.Description);
                    }
                    else
                    {
                        // existe deja, update
                        result = Conn.Update(ChantierItem);
                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, ChantierItem.Description);
                    }
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, ChantierItem.Description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Inserts a new Chantier built from the arguments, including the two float positions;
        /// there is no GUID lookup, and ChantierId is always 0 whatever Chantierid holds.
        /// </summary>
        public void AddNewChantier(string Chantierguid, int Chantierid, string description, float positiontop, float positionleft, int updateid, string action)
        {
            try
            {
                int result = 0;
                try
                {
                    // PositionTop and PositionLeft are copied unchanged from the arguments; no
                    // range is checked here.
                    Chantier newItem = new Chantier
                    {
                        ChantierGuid = Chantierguid,
                        ChantierId = 0,                   // identity column, int autoincrement, id for mobile load
                        Description = description,
                        PositionTop = positiontop,
                        PositionLeft= positionleft,
                        UpdateId = updateid,
                        Action = action
                    };

                    result = Conn.Insert(newItem);
                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, description);
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Looks up a Chantier by GUID, case-insensitively; the id argument is not part of the
        /// query, and null means no match, a failed query or a reported error.
        /// </summary>
        public Chantier GetChantier(string guid, int id)
        {
            try
            {
                Chantier chantier;
                try
                {
                    chantier = Conn.Table<Chantier>().Where(i => i.ChantierGuid.ToUpper() == guid.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    chantier = null;
                }
                return chantier;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Looks up a Chantier by Description instead of GUID; when several share the same text,
        /// the first row sqlite-net returns wins.
        /// </summary>
        public Chantier GetChantier(string description)
        {
            try
            {
                Chantier chantier;
                try
                {
                    // Both sides are upper-cased, so "Nord" and "NORD" match; a row whose
                    // Description is null does not equal any text in the SQL comparison.
                    chantier = Conn.Table<Chantier>().Where(i => i.Description.ToUpper() == description.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    chantier = null;
                }
                return chantier;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates the row with the item's primary key and returns the rows changed, 0 when nothing
        /// matched or an error was reported.
        /// </summary>
        public int SaveChantier(Chantier item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by the item's primary key and returns the count removed; unlike DeleteUsager it
        /// records nothing in a deleted-items list.
        /// </summary>
        public int DeleteChantier(Chantier item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Copies every Chantier row into a new ObservableCollection; a failing query sets
        /// StatusMessage and returns an empty collection, and an outer failure returns null.
        /// </summary>
        public ObservableCollection<Chantier> GetAllChantier()
        {
            try
            {
                ObservableCollection<Chantier> items = new ObservableCollection<Chantier>();

                try
                {
                    foreach (var Chantier in Conn.Table<Chantier>().ToList())
                    {
                        items.Add(Chantier);
                    }
                    return items;
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                return new ObservableCollection<Chantier>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Upserts a TypeChantier by TypeChantierGuid, following the same lookup, insert-or-update
        /// and status steps as AddNewChantier, with Description in the status text.
        /// </summary>
        public void AddNewTypeChantier(Models.TypeChantier TypeChantierItem)
        {
            try
            {
                int result = 0;
                try
                {
                    // The case-insensitive match means a GUID differing only in letter case from a
                    // stored one takes the update branch.
                    TypeChantier Exist = Conn.Table<TypeChantier>().Where(i => i.TypeChantierGuid.ToUpper() == TypeChantierItem.TypeChantierGuid.ToUpper()).FirstOrDefault();
                    // il n'existe pas, nouvel enregistrement
                    if (Exist == null)
                    {
                        // insérer nouveau type de chantier
                        result = Conn.Insert(TypeChantierItem);

                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, TypeChantierItem.Description);
                    }
                    else
                    {
                        // existe deja, update
                        result = Conn.Update(TypeChantierItem);
                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, TypeChantierItem.Description);
                    }
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, TypeChantierItem.Description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Inserts a TypeChantier built from the arguments without checking for an existing GUID;
        /// TypeChantierid is ignored and TypeChantierId is set to 0.
        /// </summary>
        public void AddNewTypeChantier(string TypeChantierguid, int TypeChantierid, string description, int updateid, string action)
        {
            try
            {
                int result = 0;
                try
                {
                    TypeChantier newItem = new TypeChantier
                    {
                        TypeChantierGuid = TypeChantierguid,
                        TypeChantierId = 0,                   // identity column, int autoincrement, id for mobile load
                        Description = description,
                        UpdateId = updateid,
                        Action = action
                    };

                    result = Conn.Insert(newItem);
                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, description);
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Finds a TypeChantier by GUID, case-insensitively; id is not used and null covers no
        /// match, query failure and a reported error.
        /// </summary>
        public TypeChantier GetTypeChantier(string guid, int id)
        {
            try
            {
                TypeChantier typeChantier;
                try
                {
                    typeChantier = Conn.Table<TypeChantier>().Where(i => i.TypeChantierGuid.ToUpper() == guid.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    typeChantier = null;
                }
                return typeChantier;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Finds a TypeChantier by Description, compared after upper-casing; returns the first
        /// match or null.
        /// </summary>
        public TypeChantier GetTypeChantier(string description)
        {
            try
            {
                TypeChantier typeChantier;
                try
                {
                    typeChantier = Conn.Table<TypeChantier>().Where(i => i.Description.ToUpper() == description.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    typeChantier = null;
                }
                return typeChantier;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the item back by primary key; the return is the rows changed, 0 on no match or
        /// error.
        /// </summary>
        public int SaveTypeChantier(TypeChantier item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed, or 0 after a reported error.
        /// </summary>
        public int DeleteTypeChantier(TypeChantier item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Lists all TypeChantier rows; with ordered true they come sorted by TypeChantierId
        /// ascending, otherwise in the order sqlite-net returns them. Either branch falls back to
        /// an empty collection after a failed query, and an outer failure returns null.
        /// </summary>
        public ObservableCollection<TypeChantier> GetAllTypeChantier(bool ordered = false)
        {
            try
            {
                ObservableCollection<TypeChantier> items = new ObservableCollection<TypeChantier>();

                if (ordered)
                {
                    try
                    {
                        // The sort runs in the SQL query, so ids 4, 1, 3 come back as 1, 3, 4.
                        foreach (var TypeChantier in Conn.Table<TypeChantier>().OrderBy(itm => itm.TypeChantierId).ToList())
                        {
                            items.Add(TypeChantier);
                        }
                        return items;
                    }
                    catch (Exception ex)
                    {
                        StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        // No ORDER BY is sent, so the row order is whatever SQLite produces and
                        // must not be relied on.
                        foreach (var TypeChantier in Conn.Table<TypeChantier>().ToList())
                        {
                            items.Add(TypeChantier);
                        }
                        return items;
                    }
                    catch (Exception ex)
                    {
                        StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                    }
                }

                // Reached from either branch only after its catch has set StatusMessage.
                return new ObservableCollection<TypeChantier>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Upserts a SousTypeChantier by SousTypeChantierGuid, with the same case-insensitive
        /// lookup, insert-or-update choice and shared status text as the other model overloads.
        /// </summary>
        public void AddNewSousTypeChantier(Models.SousTypeChantier SousTypeChantierItem)
        {
            try
            {
                int result = 0;
                try
                {
                    SousTypeChantier Exist = Conn.Table<SousTypeChantier>().Where(i => i.SousTypeChantierGuid.ToUpper() == SousTypeChantierItem.SousTypeChantierGuid.ToUpper()).FirstOrDefault();
                    // il n'existe pas, nouvel enregistrement
                    if (Exist == null)
                    {
                        // insérer nouveau sous-type de chantier
                        result = Conn.Insert(SousTypeChantierItem);

                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, SousTypeChantierItem.Description);
                    }
                    else
                    {
                        // existe deja, update
                        result = Conn.Update(SousTypeChantierItem);
                        StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, SousTypeChantierItem.Description);
                    }
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, SousTypeChantierItem.Description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Inserts a SousTypeChantier built from the arguments; no GUID check is made,
        /// SousTypeChantierid is ignored and the id is set to 0.
        /// </summary>
        public void AddNewSousTypeChantier(string SousTypeChantierguid, int SousTypeChantierid, string description, int updateid, string action)
        {
            try
            {
                int result = 0;
                try
                {
                    SousTypeChantier newItem = new SousTypeChantier
                    {
                        SousTypeChantierGuid = SousTypeChantierguid,
                        SousTypeChantierId = 0,                   // identity column, int autoincrement, id for mobile load
                        Description = description,
                        UpdateId = updateid,
                        Action = action
                    };

                    result = Conn.Insert(newItem);
                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, description);
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Finds a SousTypeChantier by GUID, case-insensitively; id is not used and null means no
        /// match, failure or reported error.
        /// </summary>
        public SousTypeChantier GetSousTypeChantier(string guid, int id)
        {
            try
            {
                SousTypeChantier sousTypeChantier;
                try
                {
                    sousTypeChantier = Conn.Table<SousTypeChantier>().Where(i => i.SousTypeChantierGuid.ToUpper() == guid.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    sousTypeChantier = null;
                }
                return sousTypeChantier;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Finds a SousTypeChantier by Description, compared after upper-casing; returns the first
        /// match or null.
        /// </summary>
        public SousTypeChantier GetSousTypeChantier(string description)
        {
            try
            {
                SousTypeChantier sousTypeChantier;
                try
                {
                    sousTypeChantier = Conn.Table<SousTypeChantier>().Where(i => i.Description.ToUpper() == description.ToUpper()).FirstOrDefault();
                }
                catch (Exception)
                {
                    sousTypeChantier = null;
                }
                return sousTypeChantier;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates the row with the item's primary key and returns the rows changed, or 0.
        /// </summary>
        public int SaveSousTypeChantier(SousTypeChantier item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed, or 0 after a reported error.
        /// </summary>
        public int DeleteSousTypeChantier(SousTypeChantier item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Lists all SousTypeChantier rows, sorted by SousTypeChantierId ascending when ordered is
        /// true; failure handling matches GetAllTypeChantier, an empty collection after a failed
        /// query and null after an outer failure.
        /// </summary>
        public ObservableCollection<SousTypeChantier> GetAllSousTypeChantier(bool ordered = false)
        {
            try
            {
                ObservableCollection<SousTypeChantier> items = new ObservableCollection<SousTypeChantier>();

                if (ordered)
                {
                    try
                    {
                        // Example: ids 10, 2, 7 in the table come back as 2, 7, 10; the loop
                        // variable holds SousTypeChantier items despite its name.
                        foreach (var TypeChantier in Conn.Table<SousTypeChantier>().OrderBy(itm => itm.SousTypeChantierId).ToList())
                        {
                            items.Add(TypeChantier);
                        }
                        return items;
                    }
                    catch (Exception ex)
                    {
                        StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        foreach (var TypeChantier in Conn.Table<SousTypeChantier>().ToList())
                        {
                            items.Add(TypeChantier);
                        }
                        return items;
                    }
                    catch (Exception ex)
                    {
                        StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                    }
                }

                return new ObservableCollection<SousTypeChantier>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Inserts the Niveau as given, with no lookup for an existing row, unlike the GUID-keyed
        /// upserts; StatusMessage gets the row count and Description, or the error text.
        /// </summary>
        public void AddNewNiveau(Models.Niveau niveauItem)
        {
            try
            {
                int result = 0;
                try
                {
                    result = Conn.Insert(niveauItem);

                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, niveauItem.Description);

                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, niveauItem.Description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Builds a Niveau from the arguments and inserts it; unlike the GUID-based overloads the
        /// caller's niveauid is stored as NiveauId, and Properties fills the column the constructor
        /// adds to Niveaux.
        /// </summary>
        public void AddNewNiveau(int niveauid, string description, string code, string properties)
        {
            try
            {
                int result = 0;
                try
                {
                    // The object carries only these four fields; any other Niveau property keeps
                    // its default value in the inserted row.
                    Niveau newItem = new Niveau
                    {
                        NiveauId = niveauid,
                        Description = description,
                        Code = code,
                        Properties = properties
                    };

                    result = Conn.Insert(newItem);
                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, description);
                    
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, description, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Returns the Niveau whose NiveauId equals id, or null when none matches or the query
        /// fails.
        /// </summary>
        public Niveau GetNiveau(int id)
        {
            try
            {
                Niveau niveau;
                try
                {
                    // First throws on no match and the catch maps it to null; exact integer
                    // equality, so there is no case issue.
                    niveau = Conn.Table<Niveau>().Where(i => i.NiveauId == id).First();
                }
                catch (Exception)
                {
                    niveau = null;
                }
                return niveau;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Despite the parameter name, matches against Code, comparing the text as given without
        /// the upper-casing used by the GUID lookups.
        /// </summary>
        public Niveau GetNiveau(string description)
        {
            try
            {
                Niveau niveau;
                try
                {
                    // Example: with a stored Code "RDC", GetNiveau("RDC") returns that row; the
                    // call does not upper-case either side.
                    niveau = Conn.Table<Niveau>().Where(i => i.Code == description).First();
                }
                catch (Exception)
                {
                    niveau = null;
                }
                return niveau;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates by primary key and returns the rows changed, 0 on no match or error.
        /// </summary>
        public int SaveNiveau(Niveau item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed, or 0 after a reported error.
        /// </summary>
        public int DeleteNiveau(Niveau item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns all Niveau rows as a plain List, not an ObservableCollection; an empty list
        /// follows a failed query and null an outer failure.
        /// </summary>
        public List<Niveau> GetAllNiveau()
        {
            try
            {
                try
                {
                    // The list returned is the one sqlite-net builds, handed to the caller
                    // directly.
                    return Conn.Table<Niveau>().ToList();

                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                // Reached only after the catch above has written the failure into StatusMessage.
                return new List<Niveau>();

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                // Null here differs from the empty list above; callers checking only Count would
                // throw on this path.
                return null;
            }
        }

        /// <summary>
        /// Returns the highest UpdateId among Niveau rows, 0 for an empty table or a failed query;
        /// example: UpdateIds 2 and 9 give 9.
        /// </summary>
        public int GetMaxIdNiveau()
        {
            try
            {
                Niveau maxItem;

                try
                {
                    // Descending sort plus FirstOrDefault picks the maximum; an empty table gives
                    // null, which becomes 0 below.
                    maxItem = Conn.Table<Niveau>().OrderByDescending(p => p.UpdateId).FirstOrDefault();
                }
                catch (Exception)
                {
                    maxItem = null;
                }

                if (maxItem == null)
                {
                    return 0;
                }
                else
                {
                    return maxItem.UpdateId;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Inserts the Plan as given, with no existing-row check; the result count and Nom go into
        /// StatusMessage, or the error text when the insert fails.
        /// </summary>
        public void AddNewPlan(Models.Plan planItem)
        {
            try
            {
                int result = 0;
                try
                {
                    result = Conn.Insert(planItem);

                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, planItem.Nom);

                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, planItem.Nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }

        /// <summary>
        /// Builds a Plan from sixteen arguments and inserts it, keeping the caller's planid as
        /// PlanId; the commentaire argument fills the Commentaires property.
        /// </summary>
        public void AddNewPlan(int planid, string nom, string nomfichier, string datecreation, string auteur, string formatplan, int updateid, float positionleft, float positiontop, int niveauid, string typeplan, string niveau, string commentaire, string chantier, string typechantier, string soustypechantier)
        {
            try
            {
                int result = 0;
                try
                {
                    // The date, level, site and type values arrive as text and are stored as
                    // given; nothing is parsed or checked against the other tables.
                    Plan newItem = new Plan
                    {
                        PlanId = planid,
                        Nom = nom,
                        NomFichier = nomfichier,
                        DateCreation = datecreation,
                        Auteur = auteur,
                        FormatPlan = formatplan,
                        UpdateId = updateid,
                        PositionLeft = positionleft,
                        PositionTop = positiontop,
                        NiveauId = niveauid,
                        TypePlan = typeplan,
                        Niveau = niveau,
                        Commentaires = commentaire,
                        Chantier = chantier,
                        TypeChantier = typechantier,
                        SousTypeChantier = soustypechantier
                    };

                    result = Conn.Insert(newItem);
                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, nom);

                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }


        /// <summary>
        /// Returns the Plan with PlanId equal to id, or null when none matches or the query fails.
        /// </summary>
        public Plan GetPlan(int id)
        {
            try
            {
                Plan plan;
                try
                {
                    // First throws when no plan matches and the catch turns that into null.
                    plan = Conn.Table<Plan>().Where(i => i.PlanId == id).First();
                }
                catch (Exception)
                {
                    plan = null;
                }
                return plan;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every Plan whose Chantier text equals the argument after upper-casing both
        /// sides: an empty list when none match, null after a reported failure.
        /// </summary>
        public List<Plan> GetPlanByChantier(string chantier)
        {
            try
            {
                // There is no inner try here, so any query error, including a null chantier
                // argument, goes straight to the master page report.
                return Conn.Table<Plan>().Where(i => i.Chantier.ToUpper() == chantier.ToUpper()).ToList();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                // Callers must tell this null apart from the empty list that a plain no-match
                // produces.
                return null;
            }
        }

        /// <summary>
        /// Updates by primary key and returns the rows changed, 0 on no match or error.
        /// </summary>
        public int SavePlan(Plan item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed; rows in other tables that refer to
        /// the plan, such as Devis or Rapport with its PlanId, are left in place by this call.
        /// </summary>
        public int DeletePlan(Plan item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns all Plan rows as a List; an empty list follows a failed query, recorded in
        /// StatusMessage, and null an outer failure.
        /// </summary>
        public List<Plan> GetAllPlan()
        {
            try
            {
                try
                {
                    return Conn.Table<Plan>().ToList();
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                // Only reached after the inner catch, so an empty list from an empty table and one
                // from a failed query look the same apart from StatusMessage.
                return new List<Plan>();

            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the highest UpdateId among Plan rows, or 0 when there are none or the query
        /// fails; example: UpdateIds 1, 4, 4 give 4.
        /// </summary>
        public int GetMaxIdPlan()
        {
            try
            {
                Plan plan;

                try
                {
                    plan = Conn.Table<Plan>().OrderByDescending(p => p.UpdateId).FirstOrDefault();
                }
                catch (Exception)
                {
                    plan = null;
                }

                if (plan == null)
                {
                    return 0;
                }
                else
                {
                    return plan.UpdateId;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Inserts the Devis as given, without any existing-row check; StatusMessage gets the row
        /// count and Nom, or the error text.
        /// </summary>
        public void AddNewDevis(Models.Devis devisItem)
        {
            try
            {
                int result = 0;
                try
                {
                    result = Conn.Insert(devisItem);

                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, devisItem.Nom);

                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, devisItem.Nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }


        /// <summary>
        /// Returns the first Devis whose PlanId equals id, so the argument is a plan id, not a
        /// Devis id; null when none match.
        /// </summary>
        public Devis GetDevis(int id)
        {
            try
            {
                Devis devis;
                try
                {
                    // When a plan has several Devis rows, only the first one sqlite-net returns
                    // comes back.
                    devis = Conn.Table<Devis>().Where(i => i.PlanId == id).First();
                }
                catch (Exception)
                {
                    devis = null;
                }
                return devis;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates by primary key and returns the rows changed, 0 on no match or error.
        /// </summary>
        public int SaveDevis(Devis item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed, or 0 after a reported error.
        /// </summary>
        public int DeleteDevis(Devis item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Runs a raw DISTINCT query on the Devis table's Type2 column and returns the values as
        /// strings; each row is materialised as a Rapport and only its Type2 is read. A failure
        /// returns null after reporting.
        /// </summary>
        public List<string> GetDistinctDevisTypes()
        {
            try
            {
                // Plain SQL with no ORDER BY, so the order of the distinct values is up to SQLite;
                // rows with a null Type2 collapse into one null entry.
                var distinctTypeQuery = "SELECT DISTINCT Type2 FROM Devis"; // get distinct type
                List<string> stringlist = new List<string>();

                // Query maps the single returned column onto the Type2 property by name; every
                // other property of the created objects stays at its default.
                foreach (Rapport p in Conn.Query<Rapport>(distinctTypeQuery))
                {
                    stringlist.Add(p.Type2);
                }

                return stringlist;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Copies every Devis row into a new ObservableCollection; an empty collection follows a
        /// failed query and null an outer failure.
        /// </summary>
        public ObservableCollection<Devis> GetAllDevis()
        {
            try
            {
                ObservableCollection<Devis> items = new ObservableCollection<Devis>();

                try
                {
                    foreach (var Devis in Conn.Table<Devis>().ToList())
                    {
                        items.Add(Devis);
                    }
                    return items;
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                return new ObservableCollection<Models.Devis>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the highest UpdateId among Devis rows, or 0 for an empty table or failed query;
        /// example: UpdateIds 5 and 12 give 12.
        /// </summary>
        public int GetMaxIdDevis()
        {
            try
            {
                Devis devis;

                try
                {
                    devis = Conn.Table<Devis>().OrderByDescending(p => p.UpdateId).FirstOrDefault();
                }
                catch (Exception)
                {
                    devis = null;
                }

                if (devis == null)
                {
                    return 0;
                }
                else
                {
                    return devis.UpdateId;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Inserts the Rapport as given, with no existing-row check; StatusMessage gets the row
        /// count and Nom or the error text.
        /// </summary>
        public void AddNewRapport(Models.Rapport rapportItem)
        {
            try
            {
                int result = 0;
                try
                {
                    result = Conn.Insert(rapportItem);

                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, rapportItem.Nom);
                    
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, rapportItem.Nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }


        /// <summary>
        /// Returns the first Rapport whose PlanId equals id, so the argument is a plan id; null
        /// when none match or the query fails.
        /// </summary>
        public Rapport GetRapport(int id)
        {
            try
            {
                Rapport rapport;
                try
                {
                    // First throws on no match and the catch maps that to null, the same result as
                    // a query error.
                    rapport = Conn.Table<Rapport>().Where(i => i.PlanId == id).First();
                }
                catch (Exception)
                {
                    rapport = null;
                }
                return rapport;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates by primary key and returns the rows changed, 0 on no match or error.
        /// </summary>
        public int SaveRapport(Rapport item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed, or 0 after a reported error.
        /// </summary>
        public int DeleteRapport(Rapport item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the distinct Type2 values of the Rapports table as strings, in SQLite's order; a
        /// null Type2 appears once, and a failure returns null after reporting.
        /// </summary>
        public List<string> GetDistinctRapportTypes()
        {
            try
            {
                // The table name Rapports is hard-coded in the SQL, so it must stay the table name
                // the Rapport model maps to.
                var distinctTypeQuery = "SELECT DISTINCT Type2 FROM Rapports"; // get distinct type
                List<string> stringlist = new List<string>();

                // Only the Type2 column is selected, so the Rapport objects built here carry
                // nothing but that value.
                foreach (Rapport p in Conn.Query<Rapport>(distinctTypeQuery))
                {
                    stringlist.Add(p.Type2);
                }

                return stringlist;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Copies every Rapport row into a new ObservableCollection; an empty collection follows a
        /// failed query and null an outer failure.
        /// </summary>
        public ObservableCollection<Rapport> GetAllRapports()
        {
            try
            {
                ObservableCollection<Rapport> items = new ObservableCollection<Rapport>();

                try
                {
                    foreach (var Rapport in Conn.Table<Rapport>().ToList())
                    {
                        items.Add(Rapport);
                    }
                    return items;
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                return new ObservableCollection<Models.Rapport>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the highest UpdateId among Rapport rows, or 0 when the table is empty or the
        /// query fails; example: UpdateIds 8, 3 give 8.
        /// </summary>
        public int GetMaxIdRapport()
        {
            try
            {
                Rapport rapport;

                try
                {
                    rapport = Conn.Table<Rapport>().OrderByDescending(p => p.UpdateId).FirstOrDefault();
                }
                catch (Exception)
                {
                    rapport = null;
                }

                if (rapport == null)
                {
                    return 0;
                }
                else
                {
                    return rapport.UpdateId;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Inserts the Procedure as given, without checking for an existing row; StatusMessage gets
        /// the row count and Nom or the error text.
        /// </summary>
        public void AddNewProcedure(Models.Procedure ProcedureItem)
        {
            try
            {
                int result = 0;
                try
                {
                    result = Conn.Insert(ProcedureItem);

                    StatusMessage = string.Format(Resx.AppResource.strRecordAdded, result, ProcedureItem.Nom);

                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strErrorRecordAdded, ProcedureItem.Nom, ex.Message);
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
            }
        }


        /// <summary>
        /// Returns the first Procedure whose PlanId equals id, so the argument is a plan id; null
        /// when none match or the query fails.
        /// </summary>
        public Procedure GetProcedure(int id)
        {
            try
            {
                Procedure procedure;
                try
                {
                    // When several procedures share the plan id, only the first row sqlite-net
                    // returns is used.
                    procedure = Conn.Table<Procedure>().Where(i => i.PlanId == id).First();
                }
                catch (Exception)
                {
                    procedure = null;
                }
                return procedure;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every Procedure whose Type2 equals ptype exactly, with no upper-casing; an empty
        /// list when none match.
        /// </summary>
        public List<Procedure> GetProcedureByTypes(string ptype)
        {
            try
            {
                List<Procedure> procedures;
                try
                {
                    // Built in SQL from the expression, so a type "Audit" does not match a stored
                    // "audit".
                    procedures = Conn.Table<Procedure>().Where(i => i.Type2 == ptype).ToList();
                }
                catch (Exception)
                {
                    // A failed query gives null here with no message at all, unlike the list
                    // methods that set StatusMessage and return an empty list.
                    procedures = null;
                }
                return procedures;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Updates by primary key and returns the rows changed, 0 on no match or error.
        /// </summary>
        public int SaveProcedure(Procedure item)
        {
            try
            {
                return Conn.Update(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the rows removed, or 0 after a reported error.
        /// </summary>
        public int DeleteProcedure(Procedure item)
        {
            try
            {
                return Conn.Delete(item);
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns the distinct Type2 values of the Procedures table; results from this method can
        /// be passed to GetProcedureByTypes to fetch the rows of one type. A failure returns null
        /// after reporting.
        /// </summary>
        public List<string> GetDistinctProcedureTypes()
        {
            try
            {
                // Procedures is the table name the constructor checks with TableExists; without
                // ORDER BY the value order is up to SQLite, and a null Type2 appears once.
                var distinctTypeQuery = "SELECT DISTINCT Type2 FROM Procedures"; // get distinct type
                List<string> stringlist = new List<string>();

                // Each Procedure created here holds only Type2, the single selected column; the
                // other properties keep their defaults.
                foreach (Procedure p in Conn.Query<Procedure>(distinctTypeQuery))
                {
                    stringlist.Add(p.Type2);
                }

                return stringlist;
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Copies every Procedure row into a new ObservableCollection; an empty collection follows
        /// a failed query and null an outer failure.
        /// </summary>
        public ObservableCollection<Procedure> GetAllProcedures()
        {
            try
            {
                ObservableCollection<Procedure> items = new ObservableCollection<Procedure>();

                try
                {
                    foreach (var Procedure in Conn.Table<Procedure>().ToList())
                    {
                        items.Add(Procedure);
                    }
                    return items;
                }
                catch (Exception ex)
                {
                    StatusMessage = string.Format(Resx.AppResource.strFailedRetreiveData, ex.Message);
                }

                return new ObservableCollection<Models.Procedure>();
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the highest UpdateId among Procedure rows, or 0 for an empty table or a failed
        /// query; example: UpdateIds 6, 11, 2 sort as 11, 6, 2, so 11 is returned.
        /// </summary>
        public int GetMaxIdProcedure()
        {
            try
            {
                Procedure Procedure;

                try
                {
                    Procedure = Conn.Table<Procedure>().OrderByDescending(p => p.UpdateId).FirstOrDefault();
                }
                catch (Exception)
                {
                    Procedure = null;
                }

                if (Procedure == null)
                {
                    return 0;
                }
                else
                {
                    return Procedure.UpdateId;
                }
            }
            catch (Exception ex)
            {
                App.masterPage.SetStatusMessage(ex.Message, true, ex);
                return 0;
            }
        }
    }
}
