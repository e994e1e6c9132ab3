// Stand-in for the host's Python host: runs the scripts with IronPython.
namespace ALNEVIO.RSProduction.Framework.Scripting
{
    using IronPython.Hosting;
    using Microsoft.Scripting.Hosting;

    public interface IPythonHost
    {
        dynamic ExecuteExpression(string code, object item);

        dynamic ExecuteExpression(string code, object item, object parameter);
    }

    public class PythonHost : IPythonHost
    {
        private readonly ScriptEngine engine = Python.CreateEngine();

        public dynamic ExecuteExpression(string code, object item)
        {
            return ExecuteExpression(code, item, null);
        }

        /// <summary>
        /// Runs the code in a fresh scope where item and object are the arguments, and returns the
        /// value of its last expression statement.
        /// </summary>
        public dynamic ExecuteExpression(string code, object item, object parameter)
        {
            ScriptScope scope = engine.CreateScope();
            scope.SetVariable("item", item);
            scope.SetVariable("object", parameter);
            return engine.Execute(code, scope);
        }
    }
}
