// Stand-in for the host's system manager and server client: the Unity container with the Python
// host registered, and the client that hands out the data model.
namespace Library.Data.Interfaces
{
    using Unity;

    public interface ISystemManager
    {
        IUnityContainer Container { get; }

        object ServerClient { get; }
    }
}

namespace DataRepositoryShared
{
    using ALNEVIO.RSProduction.Data.Client.Model;
    using ALNEVIO.RSProduction.Framework.Scripting;
    using Library.Data.Interfaces;
    using Unity;

    public interface IServerClient
    {
        object GetDataModel();
    }

    public class ServerClient : IServerClient
    {
        private readonly IDataModel dataModel;

        public ServerClient(IDataModel dataModel)
        {
            this.dataModel = dataModel;
        }

        public object GetDataModel()
        {
            return dataModel;
        }
    }

    public class SystemManager : ISystemManager
    {
        public SystemManager(IDataModel dataModel)
        {
            Container = new UnityContainer();
            Container.RegisterSingleton<IPythonHost, PythonHost>();
            ServerClient = new ServerClient(dataModel);
        }

        public IUnityContainer Container { get; private set; }

        public object ServerClient { get; private set; }
    }
}
