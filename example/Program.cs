/*
 * Runs the integration component once, from the command line, against an in-memory data model.
 * Main accepts no arguments, three Python script paths, or --fixed followed by three paths. The
 * scripts are stored either under the component's fixed script IDs or as the three scripts of one
 * enabled integration item. It then initializes the component over a SystemManager, lists its
 * types, reads items with an empty type filter and saves those same items back. Last, it prints
 * each integration's status and each stored script.
 */
namespace StandardOrderIntegration.Example
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using ALNEVIO.RSProduction.Data.Client.Model;
    using DataRepositoryShared;
    using Library.DataProxy;

    /// <summary>
    /// Does the host's part once: loads the scripts into the data model, then initializes the
    /// component and calls GetAllTypes, GetAllItemsOfType and SaveObjects in the host's order.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fixed mode needs exactly four arguments with --fixed first; for example "a b c d"
            // has four arguments but fails this test, and since it is neither zero nor three it
            // gets the usage message.
            bool useFixed = args.Length == 4 && args[0] == "--fixed";
            if (args.Length != 0 && args.Length != 3 && !useFixed)
            {
                Console.WriteLine("usage: dotnet run --project example -- [--fixed] TYPES.py ITEMS.py SAVE.py");
                return 2;
            }

            var dataModel = new DataModel();
            if (args.Length > 0)
            {
                // Skipping the flag keeps the three paths in the same order, types, items, save,
                // in both modes.
                int first = useFixed ? 1 : 0;
                var types = Script(args[first]);
                var items = Script(args[first + 1]);
                var save = Script(args[first + 2]);
                if (useFixed)
                {
                    // DataModel.Save keys items by ID, so these scripts are stored under the
                    // component's fixed IDs instead of the fresh ones their constructor gave them.
                    types.ID = IntegrationClass.GetTypesScriptGuid;
                    items.ID = IntegrationClass.ReadFileScriptGuid;
                    save.ID = IntegrationClass.SaveFileScriptGuid;
                    dataModel.Save(new List<object> { types, items, save });
                }
                else
                {
                    var integration = new IntegrationScriptItem();
                    integration.Caption = "example";
                    integration.EnabledToRun = true;
                    integration.GetAllTypesScript = types;
                    integration.GetAllItemsOfTypeScript = items;
                    integration.SaveobjectScript = save;
                    dataModel.Save(integration);
                }
            }

            var component = new IntegrationClass();
            component.InitializeComponent(new SystemManager(dataModel), component.GetDefaultComponentSettings(), 1);
            Console.WriteLine(component.ComponentCaption + " " + component.ComponentId);

            foreach (var type in component.GetAllTypes())
            {
                Console.WriteLine("type: " + type.FullName);
            }

            // Copies the result into a list of its own, so the list that is printed and saved does
            // not share storage with the one the component returned.
            var returned = new List<object>(component.GetAllItemsOfType(new List<Guid>()));
            foreach (var item in returned)
            {
                Console.WriteLine("item: " + JsonSerializer.Serialize(item));
            }

            component.SaveObjects(returned);

            // GetItems filters on the type ID, so every element fits this cast.
            foreach (IntegrationScriptItem integration in dataModel.GetItems(IntegrationScriptItem.TypeGuid, true))
            {
                Console.WriteLine("integration: " + integration.Caption + " LastRunOk=" + integration.LastRunOk + " Message=" + integration.Message);
            }

            foreach (PythonScriptItem script in dataModel.GetItems(PythonScriptItem.TypeGuid, true))
            {
                Console.WriteLine("script: " + script.ID + " " + script.Name);
            }

            return 0;
        }

        /// <summary>
        /// Only the file name becomes the script name; the ID stays the fresh Guid that ProxyItem's
        /// constructor set.
        /// </summary>
        private static PythonScriptItem Script(string path)
        {
            var script = new PythonScriptItem();
            script.Name = Path.GetFileName(path);
            script.Code.Value = File.ReadAllText(path);
            return script;
        }
    }
}
