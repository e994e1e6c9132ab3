/*
 * Checks IntegrationClass against the in-memory data model and the IronPython host, with the
 * Python code written inline. xUnit builds a new instance for each test, so every test starts with
 * an empty data model, a new SystemManager and a component initialized in the constructor. Tests
 * add integration items or fixed scripts, call GetAllTypes, GetAllItemsOfType and SaveObjects, and
 * then check several things: the returned values, the fixed scripts stored under the component's
 * GUIDs, the status fields on the integration items and the messages captured whenever the
 * component saves those items.
 */
namespace StandardOrderIntegration.Tests
{
    using System;
    using System.Collections.Generic;
    using ALNEVIO.RSProduction.Data.Client.Model;
    using ALNEVIO.RSProduction.Framework.Scripting;
    using DataRepositoryShared;
    using Library.Data;
    using Library.DataProxy;
    using Unity;
    using Xunit;

    public class IntegrationClassTests
    {
        /// <summary>
        /// The tests append Add calls and then a bare "types", because the host returns the value
        /// of the script's last expression statement.
        /// </summary>
        private const string TypesHeader = "from System import Type, String, Int32\nfrom System.Collections.Generic import List\ntypes = List[Type]()\n";

        private readonly StatusRecordingDataModel dataModel = new StatusRecordingDataModel();
        private readonly SystemManager system;
        private readonly IntegrationClass component = new IntegrationClass();

        public IntegrationClassTests()
        {
            system = new SystemManager(dataModel);
            component.InitializeComponent(system, new List<ComponentSetting>(), 1);
        }

        /// <summary>
        /// Records the integration items' messages as they are when the component saves them.
        /// </summary>
        private class StatusRecordingDataModel : DataModel
        {
            public readonly List<string> SavedMessages = new List<string>();

            /// <summary>
            /// Only the list overload is recorded, so items saved one at a time through
            /// Save(object) never reach SavedMessages. The cast in the loop means any list holding
            /// something other than an integration item throws.
            /// </summary>
            public override void Save(IEnumerable<object> list)
            {
                foreach (IntegrationScriptItem item in list)
                {
                    SavedMessages.Add(item.Message);
                }

                // Messages are copied before storing, because the component keeps changing the
                // same item objects after each save.
                base.Save(list);
            }
        }

        private static PythonScriptItem Script(string code)
        {
            var script = new PythonScriptItem();
            script.Code.Value = code;
            return script;
        }

        /// <summary>
        /// A null argument leaves that script unset; the item goes through Save(object), so adding
        /// it records no message.
        /// </summary>
        private IntegrationScriptItem AddIntegration(string types, string items, string save)
        {
            var integration = new IntegrationScriptItem();
            integration.Caption = "test";
            integration.EnabledToRun = true;
            integration.GetAllTypesScript = types == null ? null : Script(types);
            integration.GetAllItemsOfTypeScript = items == null ? null : Script(items);
            integration.SaveobjectScript = save == null ? null : Script(save);
            dataModel.Save(integration);
            return integration;
        }

        /// <summary>
        /// Gives null when no item has that ID, which the Assert.Null checks depend on.
        /// </summary>
        private PythonScriptItem Fixed(Guid id)
        {
            return (PythonScriptItem)dataModel.GetItem(id);
        }

        [Fact]
        public void GetAllTypesListsImportTypeThenFixedScriptTypesThenIntegrationTypes()
        {
            AddIntegration(TypesHeader + "types.Add(Int32)\ntypes", null, null);

            // The expected order is the import type first, then the fixed script's types (none
            // yet), then the integration's Int32.
            Assert.Equal(new[] { typeof(IntegrationClass.OrderOperationImport), typeof(int) }, component.GetAllTypes());
            Assert.Equal("GetAllTypesScript", Fixed(IntegrationClass.GetTypesScriptGuid).Name);

            // Edits the stored object in place; the next call must pick up the change, which puts
            // String ahead of Int32.
            Fixed(IntegrationClass.GetTypesScriptGuid).Code.Value = TypesHeader + "types.Add(String)\ntypes";
            Assert.Equal(new[] { typeof(IntegrationClass.OrderOperationImport), typeof(string), typeof(int) }, component.GetAllTypes());
        }

        [Fact]
        public void GetAllItemsOfTypeReturnsWhatTheScriptAddsAndRecordsItsStatus()
        {
            var integration = AddIntegration(null, "order = item.GetOrderImportItem()\norder.OrderNumber = 'A1'\nitem.ReturnList.Add(order)\nitem.ReturnList.Add('extra')\n'imported'", null);
            // Taken before the runs, so the check on LastRunDate shows the date was set by the
            // component.
            var before = DateTime.Now;

            component.GetAllItemsOfType(new List<Guid>());
            // Two calls followed by a count of 2 show that the items from the first call are not
            // carried into the second result.
            var items = component.GetAllItemsOfType(new List<Guid>());

            Assert.Equal(2, items.Count);
            Assert.Equal("A1", ((IntegrationClass.OrderOperationImport)items[0]).OrderNumber);
            Assert.Equal("imported", integration.Message);
            Assert.True(integration.LastRunOk);
            Assert.True(integration.LastRunDate >= before);
        }

        [Fact]
        public void GetAllItemsOfTypeWithoutIntegrationScriptsCreatesTemplatesThenRunsTheReadScript()
        {
            // With no integration items, the read and save templates are created; running each
            // through the shared host must not throw.
            Assert.Empty(component.GetAllItemsOfType(new List<Guid>()));

            var read = Fixed(IntegrationClass.ReadFileScriptGuid);
            var save = Fixed(IntegrationClass.SaveFileScriptGuid);
            Assert.Equal("GetAllItemsOfTypeScript", read.Name);
            Assert.Equal("SaveObjectsScript", save.Name);
            var pythonHost = system.Container.Resolve<IPythonHost>();
            pythonHost.ExecuteExpression(read.Code.Value, component);
            pythonHost.ExecuteExpression(save.Code.Value, component, new List<object>());

            read.Code.Value = "item.ReturnList.Add(item.GetOrderImportItem())";
            Assert.IsType<IntegrationClass.OrderOperationImport>(Assert.Single(component.GetAllItemsOfType(new List<Guid>())));
        }

        [Fact]
        public void SaveObjectsOnAFreshComponentRunsTheSaveScriptWithTheInstances()
        {
            AddIntegration(null, null, "item.ReturnList.AddRange(object)");
            var instances = new List<object> { "order" };

            component.SaveObjects(instances);

            Assert.Equal(instances, component.ReturnList);
        }

        [Fact]
        public void SaveObjectsWithoutIntegrationScriptsCreatesTheTemplateThenRunsTheSaveScript()
        {
            // An empty instance list creates no save template; a non-empty one does, but it still
            // creates no read template and its code leaves ReturnList empty.
            component.SaveObjects(new List<object>());
            Assert.Null(Fixed(IntegrationClass.SaveFileScriptGuid));

            var instances = new List<object> { "order" };
            component.SaveObjects(instances);
            var save = Fixed(IntegrationClass.SaveFileScriptGuid);
            Assert.Equal("SaveObjectsScript", save.Name);
            Assert.Null(Fixed(IntegrationClass.ReadFileScriptGuid));
            Assert.Empty(component.ReturnList);

            save.Code.Value = "item.ReturnList.AddRange(object)";
            component.SaveObjects(instances);
            Assert.Equal(instances, component.ReturnList);
        }

        [Fact]
        public void ImportScriptRunsOnlyOnceItsIntervalHasPassed()
        {
            var integration = AddIntegration(null, "'ran'", null);
            integration.IntervalInSeconds = 60;
            // Interval 60 with the last run 45 seconds ago: 45 < 60, so the script is skipped and
            // Message stays null. At 61 seconds it runs.
            integration.LastRunDate = DateTime.Now.AddSeconds(-45);

            component.GetAllItemsOfType(new List<Guid>());
            Assert.Null(integration.Message);

            integration.LastRunDate = DateTime.Now.AddSeconds(-61);
            component.GetAllItemsOfType(new List<Guid>());
            Assert.Equal("ran", integration.Message);
        }

        [Fact]
        public void ScriptErrorsAreRecordedOnTheIntegrationItem()
        {
            var integration = AddIntegration("raise Exception('types failed')", null, null);
            component.GetAllTypes();
            Assert.False(integration.LastRunOk);
            Assert.Equal("types failed", integration.Message);
            Assert.Equal("types failed", Assert.Single(dataModel.SavedMessages));

            // Clears the types script so that only the import script can fail next.
            integration.GetAllTypesScript = null;
            integration.GetAllItemsOfTypeScript = Script("raise Exception('import failed')");
            Assert.Empty(component.GetAllItemsOfType(new List<Guid>()));
            Assert.False(integration.LastRunOk);
            Assert.Equal("import failed", integration.Message);
            // A failed import run still stamps LastRunDate.
            Assert.NotEqual(default(DateTime), integration.LastRunDate);

            integration.SaveobjectScript = Script("raise Exception('save failed')");
            component.SaveObjects(new List<object> { "order" });
            Assert.Equal("save failed", integration.Message);
            // One save for each failing run, in the order the runs happened.
            Assert.Equal(new[] { "types failed", "import failed", "save failed" }, dataModel.SavedMessages);
        }

        [Fact]
        public void DisabledIntegrationsAndMissingScriptsAreSkipped()
        {
            var disabled = AddIntegration("raise Exception('types')", "raise Exception('import')", "raise Exception('save')");
            disabled.EnabledToRun = false;
            var empty = AddIntegration(null, null, null);

            Assert.Single(component.GetAllTypes());
            Assert.Empty(component.GetAllItemsOfType(new List<Guid>()));
            component.SaveObjects(new List<object> { "order" });

            Assert.Null(disabled.Message);
            Assert.Null(empty.Message);
            // Unlike the test with no integration items, the save template is not created here.
            Assert.Null(Fixed(IntegrationClass.SaveFileScriptGuid));
        }

        [Fact]
        public void TypesResultsThatAreNoTypeListAreIgnored()
        {
            // The fixed types script is stored before the component creates one. Neither this
            // string result nor the integration's List[object] is a list of types, so only the
            // import type remains.
            var fixedTypes = Script("'no list'");
            fixedTypes.ID = IntegrationClass.GetTypesScriptGuid;
            dataModel.Save(fixedTypes);
            AddIntegration("from System.Collections.Generic import List\nList[object]()", null, null);

            Assert.Equal(new[] { typeof(IntegrationClass.OrderOperationImport) }, component.GetAllTypes());
        }
    }
}
