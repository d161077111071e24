/*
 * These tests start the plugin framework the way a program would, from an XML settings file
 * written into the test's own temporary folder, and then inspect the root provider's services.
 * They cover the three load modes, a configuration that loads nothing, and failures when a plugin
 * or one of its service dependencies cannot be resolved. They also cover finding plugin
 * information in folders and assemblies, keeping one running instance per plugin, disposal, type
 * resolution through referenced assemblies, and creating instances through the type loader.
 * TempFolder gives each test a fresh folder, so copied assemblies and settings files never clash
 * between tests.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalledex.Configuration;
using Dalledex.Core;
using Dalledex.Core.Reflection;
using Xunit;

namespace Dalledex.Tests
{
    public class StartupTests : TempFolder
    {
        /// <summary>
        /// This is the location of the assembly that holds both PluginService and
        /// TypeLoaderServicePlugin, the single plugin the tests expect to find in it.
        /// </summary>
        static readonly string CorePath = typeof(PluginService).Assembly.Location;

        /// <summary>
        /// No plugin started in these tests registers IFormatProvider, so running this plugin
        /// fails; the tests at 75 and 112 rely on that.
        /// </summary>
        [ServiceDependency(typeof(IFormatProvider))]
        public class NeedsFormatPlugin : PluginBase { }

        /// <summary>
        /// Returning false from RegisterServices makes RunPlugin report failure. The static flag
        /// records that the failed instance was disposed even though the test never holds that
        /// instance, so it must be reset before each check.
        /// </summary>
        public class FailingPlugin : ServicePluginBase
        {
            public static bool Disposed;
            protected override bool RegisterServices(IDalledexServiceContainer serviceContainer) { return false; }
            protected override void Dispose(bool disposing) { Disposed = true; base.Dispose(disposing); }
        }

        /// <summary>
        /// The plugin list and directory are filled in, yet DoNotLoadPlugins is expected to ignore
        /// them, which is why the test at 65 finds no ITypeLoaderService.
        /// </summary>
        class NoPlugins : IPluginStartupConfiguration
        {
            public PluginLoadMethod LoadMethod { get { return PluginLoadMethod.DoNotLoadPlugins; } }
            public string[] References { get { return new string[0]; } }
            public int NumberOfStages { get { return 1; } }
            public string[] GetPluginsForStage(int stage) { return new[] { typeof(TypeLoaderServicePlugin).AssemblyQualifiedName }; }
            public string[] GetDirectoriesForStage(int stage) { return new[] { Path.GetDirectoryName(CorePath) }; }
            public string[] GetAssembliesToIgnore() { return new string[0]; }
        }

        /// <summary>
        /// Copies an assembly into a folder of the test's own and returns that folder.
        /// </summary>
        string CopyAssembly(string assemblyPath, string folder)
        {
            // File.Copy is called without overwrite, so copying the same assembly into the same
            // folder twice within one test would throw.
            string path = Path.Combine(Folder, folder);
            Directory.CreateDirectory(path);
            File.Copy(assemblyPath, Path.Combine(path, Path.GetFileName(assemblyPath)));
            return path;
        }

        [Fact]
        public void StartsPluginsByDirectoriesByFullNamesAndByReferencedTypes()
        {
            // Putting the core assembly in its own folder means the ByDirectories start finds
            // exactly the plugins of that assembly.
            CopyAssembly(CorePath, "plugins");
            using (DalledexRootServiceProvider root = Start("<Core Mode='ByDirectories'><PluginDirectories Stage='0'><Directory>" +
                Path.Combine(Folder, "plugins") + "</Directory></PluginDirectories></Core>"))
            {
                Assert.NotNull(root.GetService<ITypeLoaderService>());
                Assert.IsType<PluginService>(root.GetService<IPluginService>());
            }
            using (DalledexRootServiceProvider root = Start("<Core Mode='ByFullTypes'><Plugins Stage='0'><Plugin>" +
                typeof(TypeLoaderServicePlugin).AssemblyQualifiedName + "</Plugin></Plugins></Core>"))
                Assert.NotNull(root.GetService<ITypeLoaderService>());
            // In ByTypes mode the plugin is named without its assembly, so it resolves only
            // because the References element lists the core assembly.
            using (DalledexRootServiceProvider root = Start("<Core Mode='ByTypes'><References Path='.'><Assembly>" + CorePath +
                "</Assembly></References><Plugins Stage='0'><Plugin>Dalledex.Core.Reflection.TypeLoaderServicePlugin</Plugin></Plugins></Core>"))
                Assert.NotNull(root.GetService<ITypeLoaderService>());
            using (DalledexRootServiceProvider root = new DalledexRootServiceProvider(new NoPlugins()))
                Assert.Null(root.GetService<ITypeLoaderService>());
        }

        [Fact]
        public void APluginThatDoesNotResolveStopsTheStart()
        {
            // An unresolvable plugin name aborts the whole start with a PluginLoadException, and
            // the message names the plugin.
            PluginLoadException error = Assert.Throws<PluginLoadException>(() =>
                Start("<Core Mode='ByTypes'><Plugins Stage='0'><Plugin>No.Such.Plugin</Plugin></Plugins></Core>"));
            Assert.Contains("No.Such.Plugin", error.Message);
            Assert.Throws<PluginLoadException>(() => Start("<Core><Plugins Stage='0'><Plugin>" +
                typeof(NeedsFormatPlugin).AssemblyQualifiedName + "</Plugin></Plugins></Core>"));

            // The test assembly holds NeedsFormatPlugin and FailingPlugin, which both fail to run
            // in the other tests. Starting from its folder fails, and the error names that
            // directory.
            string tests = CopyAssembly(typeof(StartupTests).Assembly.Location, "tests");
            error = Assert.Throws<PluginLoadException>(() => Start("<Core Mode='ByDirectories'><PluginDirectories Stage='0'><Directory>" +
                tests + "</Directory></PluginDirectories></Core>"));
            Assert.Contains(tests, error.Message);
        }

        [Fact]
        public void PluginsAreDiscoveredInFoldersAndAssemblies()
        {
            CopyAssembly(CorePath, Path.Combine("plugins", "nested"));
            // The core copy sits one level down and native.dll is only text, so discovery has to
            // search subfolders and pass over files that are not assemblies without failing.
            WriteFile(Path.Combine("plugins", "native.dll"), "not an assembly");
            IPluginService plugins = Start("<Core/>").GetService<IPluginService>();
            string pluginName = typeof(TypeLoaderServicePlugin).FullName;

            Assert.Equal(new[] { pluginName }, plugins.LoadPluginInformations(Path.Combine(Folder, "plugins")).Plugins.Select(p => p.FullyQualifiedTypeName));
            // A folder that does not exist yields an empty collection rather than an exception.
            Assert.Empty(plugins.LoadPluginInformations(Path.Combine(Folder, "missing")).Plugins);
            Assert.Equal(new[] { pluginName }, plugins.LoadPluginInformations(AssemblyName.GetAssemblyName(CorePath)).Plugins.Select(p => p.FullyQualifiedTypeName));
            PluginInformation information = plugins.LoadPluginInformation(CorePath, pluginName);
            Assert.Equal(typeof(ITypeLoaderService).FullName, information.ExposedServices.Single().FullyQualifiedTypeName);

            // Ignored assemblies are given by file name, so the same folder that found one plugin
            // above now yields none.
            plugins.AssembliesToIgnore = new[] { "Dalledex.Core.dll" };
            Assert.Empty(plugins.LoadPluginInformations(Path.Combine(Folder, "plugins")).Plugins);
        }

        [Fact]
        public void RunningPluginsKeepsOneInstanceOfEachAndDisposesThem()
        {
            DalledexRootServiceProvider root = Start("<Core/>");
            IPluginService plugins = root.GetService<IPluginService>();
            PluginInformation typeLoader = new PluginInformation(typeof(TypeLoaderServicePlugin));
            PluginInformationCollection withMissingService = new PluginInformationCollection();
            withMissingService.Add(typeLoader);
            withMissingService.Add(new PluginInformation(typeof(NeedsFormatPlugin)));

            // One plugin's missing dependency makes the whole batch fail, and the plugin that
            // could run is left unstarted, as GetPlugin returning null shows.
            Assert.False(plugins.RunPlugins(withMissingService));
            Assert.Null(plugins.GetPlugin(typeLoader));
            Assert.True(plugins.RunPlugin(typeLoader));
            IPlugin running = plugins.GetPlugin(typeLoader);
            // Running an already running plugin again succeeds and keeps the first instance rather
            // than creating another.
            Assert.True(plugins.RunPlugin<TypeLoaderServicePlugin>());
            Assert.Same(running, plugins.GetPlugin(typeLoader));
            Assert.True(running.Running);

            FailingPlugin.Disposed = false;
            Assert.False(plugins.RunPlugin<FailingPlugin>());
            Assert.True(FailingPlugin.Disposed);
            Assert.Null(plugins.GetPlugin(new PluginInformation(typeof(FailingPlugin))));

            // Disposing the root disposes the running plugins and the plugin service, so later use
            // of either throws ObjectDisposedException.
            root.Dispose();
            Assert.Throws<ObjectDisposedException>(() => ((ServicePluginBase)running).ServiceProvider);
            Assert.Throws<ObjectDisposedException>(() => plugins.RunPlugin(typeLoader));
        }

        [Fact]
        public void TypesResolveThroughReferencedAssemblies()
        {
            ITypeResolutionService types = Start("<Core/>").GetService<ITypeResolutionService>();
            Assembly configuration = typeof(XmlHandler).Assembly;
            // The same object serves as ITypeResolutionService and IPluginService. Before the
            // configuration assembly is referenced its types resolve to null, and afterwards the
            // same name returns the loaded type.
            Assert.Null(types.GetType("Dalledex.Configuration.XmlHandler"));

            ((IPluginService)types).ReferenceAssembly(configuration.Location);
            Assert.Same(typeof(XmlHandler), types.GetType("Dalledex.Configuration.XmlHandler"));
            Assert.Same(configuration, types.GetAssembly(configuration.GetName()));
            // Both sides are compared as Uri objects, so the two paths are compared as file URIs
            // rather than as raw strings.
            Assert.Equal(new Uri(configuration.Location), new Uri(types.GetPathOfAssembly(configuration.GetName())));
            Assert.Null(types.GetType("Dalledex.Configuration.NoSuchType"));

            ((IPluginService)types).ReferenceAssembly(typeof(Dalledex.Math.Vector2).Assembly.Location);
            // With throwOnError set to true, a name that cannot be found throws TypeLoadException
            // instead of returning null.
            Assert.Same(typeof(Dalledex.Math.Vector2), types.GetType("Dalledex.Math.Vector2", true));
            Assert.Throws<TypeLoadException>(() => types.GetType("Dalledex.Math.NoSuchType", true));
        }

        [Fact]
        public void TypeLoaderFindsAndMakesTypes()
        {
            DalledexRootServiceProvider root = Start("<Core Mode='ByFullTypes'><Plugins Stage='0'><Plugin>" +
                typeof(TypeLoaderServicePlugin).AssemblyQualifiedName + "</Plugin></Plugins></Core>");
            ITypeLoaderService loader = root.GetService<ITypeLoaderService>();

            // GetAllTypes below also returns ServicePluginBase, PluginBase and IPlugin, yet
            // InstanceAllTypes yields only TypeLoaderServicePlugin. It therefore creates instances
            // only of types it can construct.
            Assert.IsType<TypeLoaderServicePlugin>(loader.InstanceAllTypes<ServicePluginBase>(CorePath).Single());
            Assert.IsType<TypeLoaderServicePlugin>(loader.InstanceAllTypes<IPlugin>(CorePath).Single());
            // The extra argument, root, is passed to the constructor, so DalledexServiceContainer
            // is built around the root provider.
            Assert.IsType<DalledexServiceContainer>(loader.InstanceAllTypes<IDalledexServiceContainer>(CorePath, root).Single());
            Assert.Equal(new[] { "Dalledex.Core.Reflection.TypeLoaderServicePlugin", "Dalledex.Core.ServicePluginBase" },
                loader.GetAllTypes<ServicePluginBase>(CorePath).Select(t => t.FullyQualifiedTypeName).OrderBy(n => n));
            Assert.Equal(new[] { "Dalledex.Core.IPlugin", "Dalledex.Core.PluginBase", "Dalledex.Core.Reflection.TypeLoaderServicePlugin", "Dalledex.Core.ServicePluginBase" },
                loader.GetAllTypes<IPlugin>(CorePath).Select(t => t.FullyQualifiedTypeName).OrderBy(n => n));
            // Without a type filter, every type the assembly reports through GetTypes is counted.
            Assert.Equal(typeof(PluginService).Assembly.GetTypes().Length, loader.GetAllTypes(CorePath).Count);

            Assert.IsType<DalledexServiceContainer>(loader.InstanceType<IDalledexServiceContainer>(typeof(DalledexServiceContainer), new object[] { root }, true));
            string path = Path.Combine(Folder, "made.xml");
            root.GetService<IPluginService>().ReferenceAssembly(typeof(XmlFileConfigurationService).Assembly.Location);
            // The configuration assembly was referenced just before, so the short assembly name
            // resolves. The argument array supplies the file path to the constructor, and writing
            // one value creates the file.
            IConfigurationService settings = loader.InstanceType<IConfigurationService>("Dalledex.Configuration",
                typeof(XmlFileConfigurationService).FullName, new object[] { path }, true);
            settings.WriteValue("A", "B", 1);
            Assert.True(File.Exists(path));
            // With throwOnError false, an unknown assembly and type give null instead of an
            // exception.
            Assert.Null(loader.InstanceType<IConfigurationService>("No.Such.Assembly", "No.Such.Type", null, false));
            // A null argument array constructs Vector2 with no arguments, and the value comes back
            // boxed as object.
            Assert.IsType<Dalledex.Math.Vector2>(loader.InstanceType<object>("Dalledex.Math", "Dalledex.Math.Vector2", null, true));
        }
    }
}
