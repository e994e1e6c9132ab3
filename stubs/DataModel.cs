// Stand-in for the host's data model: keeps its items in memory, and the two kinds of item that
// the component reads and writes, Python scripts and integration scripts.
namespace ALNEVIO.RSProduction.Framework.Data.Model
{
    public enum RSEntityTypes
    {
        RSPythonScript
    }
}

namespace Library.DataProxy
{
    using System;

    public class ProxyItem
    {
        public ProxyItem(Guid typeId)
        {
            ID = Guid.NewGuid();
            TypeId = typeId;
        }

        public Guid ID { get; set; }

        public Guid TypeId { get; private set; }
    }

    public class ScriptCode
    {
        public string Value { get; set; }
    }

    public class PythonScriptItem : ProxyItem
    {
        // The stand-in's own entity type ID for Python script items.
        public static readonly Guid TypeGuid = new Guid("3c1f6a52-9d4e-4b7a-8f20-5e6d7c8b9a01");

        public PythonScriptItem() : base(TypeGuid)
        {
            Code = new ScriptCode();
        }

        public string Name { get; set; }

        public string Namespace { get; set; }

        public ScriptCode Code { get; private set; }
    }

    public class IntegrationScriptItem : ProxyItem
    {
        public static readonly Guid TypeGuid = new Guid("8beb37bf-b359-4664-98f9-d996179a3031");

        public IntegrationScriptItem() : base(TypeGuid)
        {
        }

        public string Caption { get; set; }

        public bool EnabledToRun { get; set; }

        public int IntervalInSeconds { get; set; }

        public DateTime LastRunDate { get; set; }

        public bool LastRunOk { get; set; }

        public double LastRunTime { get; set; }

        public string Message { get; set; }

        public PythonScriptItem GetAllItemsOfTypeScript { get; set; }

        public PythonScriptItem GetAllTypesScript { get; set; }

        public PythonScriptItem SaveobjectScript { get; set; }
    }
}

namespace ALNEVIO.RSProduction.Data.Client.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ALNEVIO.RSProduction.Framework.Data.Model;
    using Library.DataProxy;

    public interface IDataModel
    {
        List<object> GetItems(Guid typeId, bool includeDerived);

        dynamic GetItem(Guid id);

        dynamic CreateNew(RSEntityTypes entityType);

        void Save(object item);

        void Save(IEnumerable<object> items);
    }

    public class DataModel : IDataModel
    {
        private readonly Dictionary<Guid, ProxyItem> items = new Dictionary<Guid, ProxyItem>();

        /// <summary>
        /// The stand-in has no derived entity types, so includeDerived changes nothing.
        /// </summary>
        public List<object> GetItems(Guid typeId, bool includeDerived)
        {
            return items.Values.Where(item => item.TypeId == typeId).Cast<object>().ToList();
        }

        public dynamic GetItem(Guid id)
        {
            ProxyItem item;
            return items.TryGetValue(id, out item) ? item : null;
        }

        /// <summary>
        /// Python scripts are the only entity type of the stand-in; the new item is stored on Save.
        /// </summary>
        public dynamic CreateNew(RSEntityTypes entityType)
        {
            return new PythonScriptItem();
        }

        public void Save(object item)
        {
            var proxyItem = (ProxyItem)item;
            items[proxyItem.ID] = proxyItem;
        }

        public virtual void Save(IEnumerable<object> list)
        {
            foreach (var item in list)
            {
                Save(item);
            }
        }
    }
}
