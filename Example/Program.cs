/*
 * Starts the framework as a caller does: reads the settings file named by the first argument,
 * starts DalledexRootServiceProvider with it, compiles the C# file named by the second argument
 * through the IScriptEngineFactory service, runs the static method named by the third and fourth
 * arguments (class, method) and prints what it returns.
 */
using System;
using Dalledex.Configuration;
using Dalledex.Core;
using Dalledex.Scripting;

static class Program
{
    static void Main(string[] args)
    {
        using (DalledexRootServiceProvider root = new DalledexRootServiceProvider(new XmlFileConfigurationService(args[0])))
        {
            IScriptEngine engine = root.GetService<IScriptEngineFactory>().CreateEngine("CSharp");
            engine.AddFromFile(args[1], false, false, null);
            engine.Compile();
            Console.WriteLine(engine.RunStaticMethod<object>(args[2], args[3]));
        }
    }
}
