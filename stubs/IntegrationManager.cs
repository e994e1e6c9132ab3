// Stand-in for the host's component framework: the base class of integration components, the
// component settings, the component log and the host's clock.
namespace Library.Data
{
    using System;

    public interface IComponent
    {
    }

    public class ComponentSetting
    {
    }

    public static class RSDateTime
    {
        public static DateTime Now
        {
            get
            {
                return DateTime.Now;
            }
        }
    }
}

namespace Component
{
    using System;
    using System.Collections.Generic;
    using Library.Data;
    using Library.Data.Interfaces;

    public class ComponentLog
    {
        public void Debug(string message, string category)
        {
            Write("Debug", category, message);
        }

        public void Information(string message, string category)
        {
            Write("Information", category, message);
        }

        public void Error(string message, Exception exception, string category)
        {
            Write("Error", category, message + ": " + exception.Message);
        }

        private static void Write(string level, string category, string message)
        {
            Console.Error.WriteLine(level + " [" + category + "] " + message);
        }
    }

    public abstract class RSIntegrationManager : IComponent
    {
        protected ComponentLog _log = new ComponentLog();

        public abstract string ComponentCaption { get; }

        public abstract string ComponentDescription { get; }

        public abstract Guid ComponentId { get; }

        public abstract IComponent Clone();

        public abstract List<ComponentSetting> GetDefaultComponentSettings();

        public virtual void InitializeComponent(ISystemManager system, List<ComponentSetting> settings, long installationID)
        {
        }

        public abstract List<Type> GetAllTypes();

        public abstract List<object> GetAllItemsOfType(List<Guid> TypeGuids);

        public abstract void SaveObjects(List<object> InstancesToSave);
    }
}
