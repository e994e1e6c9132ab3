/*
 * Connects an integration manager to Python scripts stored in the data model, so that loading
 * items, listing types and saving entities are each done by running script code with this
 * component passed in. Each of the three entry points fetches the script items by a type id, runs
 * each enabled one whose relevant script is set, records the outcome on the item and saves the
 * items back. When no script items exist for loading or saving, it falls back to a fixed script
 * entity identified by a static Guid, creating comment-only placeholder scripts if that entity is
 * missing. Scripts hand data back either through the shared ReturnList or as their return value.
 * InitializeComponent must run first, since every path reads the system manager it stores.
 */
namespace StandardOrderIntegration
{
    using System;
    using System.Collections.Generic;
    using Library.Data;
    using Library.Data.Interfaces;

    using Library.DataProxy;

    using Unity;
    using ALNEVIO.RSProduction.Data.Client.Model;

    using DataRepositoryShared;
    using ALNEVIO.RSProduction.Framework.Data.Model;
    using ALNEVIO.RSProduction.Framework.Scripting;

    public class IntegrationClass : Component.RSIntegrationManager
    {
        /// <summary>
        /// Resolved from the system container on first use by the public entry points and then
        /// reused; the private fallback methods resolve their own local host instead.
        /// </summary>
        IPythonHost pythonHost = null;
        /// <summary>
        /// Set only by InitializeComponent; every data access and host lookup goes through it, so
        /// calling any other method first throws a NullReferenceException.
        /// </summary>
        ISystemManager _system;

        /// <summary>
        /// Fixed IDs of the fallback script entities: the read script is run by the load fallback,
        /// the save script by the save fallback, and the types script on every GetAllTypes call.
        /// </summary>
        public static Guid ReadFileScriptGuid = new Guid("0449a826-95c3-4554-972b-fdd2e253ed9e");
        public static Guid SaveFileScriptGuid = new Guid("e0bfb449-ff1e-4ed0-b541-75ed7fe11c84");
        public static Guid GetTypesScriptGuid = new Guid("7edce585-d861-45e8-9d68-1a022e718f4f");

        /// <summary>
        /// Shared between calls and scripts: GetAllItemsOfType clears it, the scripts receive this
        /// component and fill it, and the same list is then handed back to the caller.
        /// </summary>
        public List<object> returnList = new List<object>();

        /// <summary>
        /// Flat import record whose type is always reported by GetAllTypes; all values except the
        /// two dates are kept as strings, and Field1 to Field10 carry no fixed meaning in this
        /// code.
        /// </summary>
        public class OrderOperationImport
        {
            public string OrderNumber { get; set; }
            public string Quantity { get; set; }
            public DateTime PlannedStartDate { get; set; }
            public DateTime PlannedFinishedDate { get; set; }
            public string ArticleNumber { get; set; }
            public string ArticleName { get; set; }
            public string PlanningGroup { get; set; }
            public string Field1 { get; set; }
            public string Field2 { get; set; }
            public string Field3 { get; set; }
            public string Field4 { get; set; }
            public string Field5 { get; set; }
            public string Field6 { get; set; }
            public string Field7 { get; set; }
            public string Field8 { get; set; }
            public string Field9 { get; set; }
            public string Field10 { get; set; }
        }

        /// <summary>
        /// Returns a fresh instance rather than a copy, so the clone has no system manager or host
        /// until InitializeComponent is called on it.
        /// </summary>
        public override Library.Data.IComponent Clone()
        {
            return new IntegrationClass();
        }

        public override string ComponentCaption
        {
            get
            {
                return "PythonOrderIntegration";
            }
        }

        public override string ComponentDescription
        {
            get
            {
                return "Generic Python order integration";
            }
        }

        public override Guid ComponentId
        {
            get
            {
                return new Guid("5FF13A0B-575F-4C74-BC16-C1291839685C");
            }
        }

        /// <summary>
        /// Exposed so scripts can fill or replace the list; a list a script assigns here during
        /// GetAllItemsOfType is what that method returns, because it returns the field after the
        /// scripts run.
        /// </summary>
        public List<object> ReturnList
        {
            get
            {
                return returnList;
            }
            set
            {
                returnList = value;
            }
        }

        /// <summary>
        /// Lets a script create an import record without referring to the nested type by name.
        /// </summary>
        public OrderOperationImport GetOrderImportItem()
        {
            return new OrderOperationImport();
        }

        /// <summary>
        /// The TypeGuids argument is not read; which scripts run depends only on the script items'
        /// own settings and timing.
        /// </summary>
        public override List<object> GetAllItemsOfType(List<Guid> TypeGuids)
        {
            // 8beb37bf-b359-4664-98f9-d996179a3031 = Python script guid
            var PythonScripts = ((IDataModel)((IServerClient)_system.ServerClient).GetDataModel()).GetItems(new Guid("8beb37bf-b359-4664-98f9-d996179a3031"), true);

            if (pythonHost == null)
                pythonHost = _system.Container.Resolve<IPythonHost>();

            // Taken once before the loop, so all scripts in one call are compared against the same
            // moment even if earlier scripts take a while.
            DateTime startDate = RSDateTime.Now;

            // Cleared before any script runs so items from a previous call are not returned again;
            // if no script qualifies, the result is empty.
            returnList.Clear();

            if (PythonScripts.Count > 0)
            {
                foreach (dynamic PythonScript in PythonScripts)
                {
                    // A script runs only when enabled, has a load script, and strictly more
                    // seconds than its interval have passed since its last run; for example with a
                    // 10 second interval, a last run 10 seconds ago is skipped and one 10.5
                    // seconds ago runs.
                    if (PythonScript.EnabledToRun && PythonScript.GetAllItemsOfTypeScript != null && ((startDate - PythonScript.LastRunDate).TotalSeconds > PythonScript.IntervalInSeconds))
                    {
                        DateTime scriptStartDate = RSDateTime.Now;

                        try
                        {
                            _log.Debug("Running load all data script Python-Script " + PythonScript.Caption, "PythonIntegration");

                            var retVal = pythonHost.ExecuteExpression(PythonScript.GetAllItemsOfTypeScript.Code.Value, this);

                            // Any non-null script result is stored as text in the item's Message,
                            // replacing the previous message.
                            if (retVal != null)
                                PythonScript.Message = retVal.ToString();

                            PythonScript.LastRunOk = true;
                        }
                        catch (Exception ex)
                        {
                            _log.Error("Error while running integration " + PythonScript.Caption, ex, "PythonIntegration");
                            PythonScript.Message = ex.Message;
                            PythonScript.LastRunOk = false;
                        }

                        // Run date and duration are written whether the script succeeded or threw,
                        // so a failing script also waits a full interval before its next try.
                        PythonScript.LastRunDate = RSDateTime.Now;
                        PythonScript.LastRunTime = (RSDateTime.Now - scriptStartDate).TotalSeconds;
                    }
                }

                // Saving to update status
                ((IDataModel)((IServerClient)_system.ServerClient).GetDataModel()).Save(PythonScripts);

            }
            else
            {
                // Used only when there are no script items at all; if items exist but none
                // qualify, this fallback does not run.
                RunImportOrderLogic();
                
            }

            return returnList;
        }
        
        /// <summary>
        /// Runs the fixed read script with this component, so it fills ReturnList just as the item
        /// scripts do; if that script entity is missing, it creates the read and save placeholders
        /// instead and nothing is loaded on this call. Errors are logged and swallowed.
        /// </summary>
        private void RunImportOrderLogic()
        {
            try
            {

                IPythonHost pythonHost = _system.Container.Resolve<IPythonHost>();
                IDataModel dm = ((IServerClient)_system.ServerClient).GetDataModel() as IDataModel;
                if (pythonHost != null && dm != null)
                {
                    var pythonScriptItem = dm.GetItem(ReadFileScriptGuid);
                    if (pythonScriptItem != null)
                    {
                        _log.Debug("Running load all data script Python-Script specific script integration, Script GUID " + ReadFileScriptGuid, "PythonIntegration");

                        pythonHost.ExecuteExpression(pythonScriptItem.Code.Value, this);
                    }
                    else
                    {

                        // Placeholders hold only comment text, so once saved they are found and
                        // run on later calls but do nothing until edited.
                        var pythonscript = dm.CreateNew(RSEntityTypes.RSPythonScript);
                        pythonscript.ID = ReadFileScriptGuid;
                        pythonscript.Name = "GetAllItemsOfTypeScript";
                        pythonscript.Namespace = "ALNEVIO.PythonOrderIntegration";
                        pythonscript.Code.Value = "#Runs when GetAllItemsOfType method is called every 10s, item is the PythonOrderIntegration component with item.ReturnList<object> property.\n" +
                        "#That property is returned to the IntegrationManager each run and should be filled in with items to integrate.";

                        dm.Save(pythonscript);

                        pythonscript = dm.CreateNew(RSEntityTypes.RSPythonScript);
                        pythonscript.ID = SaveFileScriptGuid;
                        pythonscript.Name = "SaveObjectsScript";
                        pythonscript.Namespace = "ALNEVIO.PythonOrderIntegration";
                        pythonscript.Code.Value = "#Runs when an IRSProxyItem that has SaveEntityOverride gets saved. item is the PythonOrderIntegration component and object is a List<object> of the entities being saved ";

                        dm.Save(pythonscript);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error while running specific script integration, Script GUID " + ReadFileScriptGuid, ex, "PythonIntegration");
            }
        }

        /// <summary>
        /// Builds the type list in order: the built-in import record type, then the fixed types
        /// script's result, then each enabled item script's result.
        /// </summary>
        public override List<Type> GetAllTypes()
        {
            var list = new List<Type>();
            list.Add(typeof(OrderOperationImport));

            list.AddRange(RunGetAllTypesLogic());

            var PythonScripts = ((IDataModel)((IServerClient)_system.ServerClient).GetDataModel()).GetItems(new Guid("8beb37bf-b359-4664-98f9-d996179a3031"), true);

            if (pythonHost == null)
                pythonHost = _system.Container.Resolve<IPythonHost>();

            foreach (dynamic PythonScript in PythonScripts)
            {
                try
                {
                    // Unlike loading, no interval check applies here, and run date, duration and
                    // success flag are not updated on success.
                    if (PythonScript.EnabledToRun && PythonScript.GetAllTypesScript != null)
                    {
                        _log.Debug("Running load all types script Python-Script " + PythonScript.Caption, "PythonIntegration");


                        var retVal = pythonHost.ExecuteExpression(PythonScript.GetAllTypesScript.Code.Value, this);

                        // Results that are not a List<Type> are dropped silently, so a Python list
                        // of types or a single type adds nothing.
                        if (retVal != null && retVal is List<Type>)
                            list.AddRange(retVal);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is recorded on the item and persisted by the save after the
                    // loop; the remaining scripts still run.
                    PythonScript.Message = ex.Message;
                    PythonScript.LastRunOk = false;
                    _log.Error("Error while getting types for integration " + PythonScript.Caption, ex, "PythonIntegration");
                }
            }

            // Saving to update status
            ((IDataModel)((IServerClient)_system.ServerClient).GetDataModel()).Save(PythonScripts);

            return list;
        }

        /// <summary>
        /// Runs on every GetAllTypes call whether or not item scripts exist; when the fixed types
        /// script is missing it creates a comment-only placeholder, and in that case or on error it
        /// returns an empty list.
        /// </summary>
        private List<Type> RunGetAllTypesLogic()
        {
            var returnList = new List<Type>();

            try
            {

                IPythonHost pythonHost = _system.Container.Resolve<IPythonHost>();
                IDataModel dm = ((IServerClient)_system.ServerClient).GetDataModel() as IDataModel;
                if (pythonHost != null && dm != null)
                {
                    var pythonScriptItem = dm.GetItem(GetTypesScriptGuid);
                    if (pythonScriptItem != null)
                    {
                        _log.Debug("Running all types specific script integration, Script GUID" + GetTypesScriptGuid, "PythonIntegration");

                        var retVal  = pythonHost.ExecuteExpression(pythonScriptItem.Code.Value, this);

                        if (retVal != null && retVal is List<Type>)
                            returnList.AddRange(retVal);


                    }
                    else
                    {

                        var pythonscript = dm.CreateNew(RSEntityTypes.RSPythonScript);
                        pythonscript.ID = GetTypesScriptGuid;
                        pythonscript.Name = "GetAllTypesScript";
                        pythonscript.Namespace = "ALNEVIO.PythonOrderIntegration";
                        pythonscript.Code.Value = "#Runs when GetAllTypes method is called at the beginning of server start, item is the PythonOrderIntegration component. Script Should return List<Type>.";

                        dm.Save(pythonscript);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error while getting types for specific script integration, Script GUID" + GetTypesScriptGuid, ex, "PythonIntegration");
            }

            return returnList;
        }

        /// <summary>
        /// Offers no settings; an empty list is returned on each call.
        /// </summary>
        public override List<ComponentSetting> GetDefaultComponentSettings()
        {
            return new List<ComponentSetting>();
        }

        public override void InitializeComponent(ISystemManager system, List<ComponentSetting> settings, long installationID)
        {
            base.InitializeComponent(system, settings, installationID);
            _system = system;
        }

        /// <summary>
        /// An empty list returns at once without touching scripts or the data model.
        /// </summary>
        public override void SaveObjects(List<object> InstancesToSave)
        {
            if (InstancesToSave.Count > 0)
            {

                // 8beb37bf-b359-4664-98f9-d996179a3031 = Python script guid
                var PythonScripts = ((IDataModel)((IServerClient)_system.ServerClient).GetDataModel()).GetItems(new Guid("8beb37bf-b359-4664-98f9-d996179a3031"), true);
                if (pythonHost == null)
                    pythonHost = _system.Container.Resolve<IPythonHost>();

                if (PythonScripts.Count > 0)
                {
                    foreach (dynamic PythonScript in PythonScripts)
                    {
                        try
                        {
                            if (PythonScript.EnabledToRun && PythonScript.SaveobjectScript != null)
                            {
                                _log.Information("Running save data script Python-Script " + PythonScript.Caption + " instances count " + InstancesToSave.Count, "PythonIntegration");
                                // Each enabled save script receives this component and the same
                                // list of instances; since they share the list, changes one script
                                // makes to it are seen by the next.
                                pythonHost.ExecuteExpression(PythonScript.SaveobjectScript.Code.Value, this, InstancesToSave);
                            }
                        }
                        catch (Exception ex)
                        {
                            // As in GetAllTypes, the error is kept on the item for the save after
                            // the loop, and the remaining scripts still get the instances.
                            PythonScript.Message = ex.Message;
                            PythonScript.LastRunOk = false;
                            _log.Error("Error while saving entities integration " + PythonScript.Caption, ex, "PythonIntegration");
                        }
                    }

                    // Saving to update status
                    ((IDataModel)((IServerClient)_system.ServerClient).GetDataModel()).Save(PythonScripts);
                }
                else
                {
                     // Used only when no script items exist, mirroring the load fallback.
                     RunExportOrderLogic(InstancesToSave);
                    
                }

            }
        }

        /// <summary>
        /// Runs the fixed save script with the instances, or creates its placeholder if missing, in
        /// which case these instances are not passed to any script. Errors are logged and not
        /// rethrown, so the caller cannot tell the save failed.
        /// </summary>
        private void RunExportOrderLogic(List<object> parameter)
        {
            try
            {

                IPythonHost pythonHost = _system.Container.Resolve<IPythonHost>();
                IDataModel dm = ((IServerClient)_system.ServerClient).GetDataModel() as IDataModel;
                if (pythonHost != null && dm != null)
                {
                    var pythonScriptItem = dm.GetItem(SaveFileScriptGuid);
                    if (pythonScriptItem != null)
                    {
                        _log.Information("Running save data script specific script integration, Script GUID" + SaveFileScriptGuid + " instances count " + parameter.Count, "PythonIntegration");

                        pythonHost.ExecuteExpression(pythonScriptItem.Code.Value, this, parameter);
                    }
                    else
                    {

                        var pythonscript = dm.CreateNew(RSEntityTypes.RSPythonScript);
                        pythonscript.ID = SaveFileScriptGuid;
                        pythonscript.Name = "SaveObjectsScript";
                        pythonscript.Namespace = "ALNEVIO.PythonOrderIntegration";
                        pythonscript.Code.Value = "#Runs when an IRSProxyItem that has SaveEntityOverride gets saved. item is the PythonOrderIntegration component and object is a List<object> of the entities being saved ";

                        dm.Save(pythonscript);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error while saving entities for specific script integration, Script GUID" + SaveFileScriptGuid, ex, "PythonIntegration");
            }
        }
    }
}
