/*
 * Tests XmlFileConfigurationService against files in the folder given by TempFolder, and
 * XmlHandler against an in-memory stream. A fresh instance reads back typed values, arrays and
 * whole objects, which shows that each write saves the file. Missing or unconvertible values give
 * defaults, deletes prune emptied parents, and GetPaths yields keyed paths. A section kept in its
 * own file is read and written, and a reload sees outside changes. The plugin start-up settings
 * resolve references, stages and mode names into load methods.
 */
using System;
using System.IO;
using System.Text;
using Dalledex.Configuration;
using Dalledex.Core;
using Xunit;

namespace Dalledex.Tests
{
    public class ConfigurationTests : TempFolder
    {
        /// <summary>
        /// A plain class with public fields that WriteClass and ReadClass round-trip.
        /// </summary>
        public class Window
        {
            public int Width;
            public string Title;
        }

        [Fact]
        public void ValuesArraysAndClassesAreSavedOnEachWrite()
        {
            string path = Path.Combine(Folder, "settings.xml");
            XmlFileConfigurationService settings = new XmlFileConfigurationService(path);
            // Nothing is saved explicitly, so the reread instance below sees these values only
            // because each write stores the file.
            settings.WriteValue("App/Window", "Width", 640);
            settings.WriteValue("App/Title", "Default", "Hello");
            settings.WriteValueArray("App/Recent", "File", new[] { "a.txt", "b.txt" });
            settings.WriteClass("App/Layout", new Window { Width = 3, Title = "main" });

            XmlFileConfigurationService reread = new XmlFileConfigurationService(path);
            Assert.Equal(640, reread.ReadValue("App/Window", "Width", 0));
            Assert.Equal("Hello", reread.ReadValue("App/Title", "Default", ""));
            // Checks the raw text: a value written under the name Default becomes the element's
            // own text, not an attribute.
            Assert.Contains("<Title>Hello</Title>", File.ReadAllText(path));
            Assert.Equal(new[] { "a.txt", "b.txt" }, reread.ReadValueArray<string>("App/Recent", "File"));
            Window layout = reread.ReadClass<Window>("App/Layout");
            Assert.Equal(3, layout.Width);
            Assert.Equal("main", layout.Title);

            byte[] xml = Encoding.UTF8.GetBytes("<Configuration><App Width='1'/></Configuration>");
            MemoryStream stream = new MemoryStream();
            stream.Write(xml, 0, xml.Length);
            stream.Position = 0;
            // The first handler, built with true, writes, and the second, built with false, only
            // reads. Rewinding before each makes both start at the stream's beginning, where the
            // read finds Width 2.
            new XmlHandler(stream, true).WriteValue("App", "Width", 2);
            stream.Position = 0;
            Assert.Equal(2, new XmlHandler(stream, false).ReadValue("App", "Width", 0));
        }

        [Fact]
        public void MissingOrUnconvertibleValuesGiveTheDefault()
        {
            XmlFileConfigurationService settings = new XmlFileConfigurationService(Path.Combine(Folder, "settings.xml"));
            // The string "wide" stored in an int setting makes the later int read return the given
            // default, 7, instead of throwing.
            settings.WriteValue("App/Window", "Width", "wide");
            Assert.Equal(7, settings.ReadValue("App/Window", "Width", 7));
            Assert.Equal(8, settings.ReadValue("App/Window", "Height", 8));
            Assert.Equal(9, settings.ReadValue("App/Missing", "Width", 9));
            // A missing array reads as an empty result, not null.
            Assert.Empty(settings.ReadValueArray<int>("App/Missing", "Item"));
        }

        [Fact]
        public void DeleteElementPrunesTheParentsItEmpties()
        {
            string path = Path.Combine(Folder, "settings.xml");
            XmlFileConfigurationService settings = new XmlFileConfigurationService(path);
            settings.WriteValue("A/B/C", "X", 1);
            settings.WriteValue("A/D", "X", 2);
            // Deleting C leaves B empty, so B goes too. A stays because D still sits under it.
            settings.DeleteElement("A/B/C");

            string saved = File.ReadAllText(path);
            Assert.DoesNotContain("<B", saved);
            Assert.Equal(2, new XmlFileConfigurationService(path).ReadValue("A/D", "X", 0));
        }

        [Fact]
        public void GetPathsGivesAKeyedPathForEachElement()
        {
            XmlFileConfigurationService settings = new XmlFileConfigurationService(Path.Combine(Folder, "settings.xml"));
            // The bracketed predicate selects a Server element by its Name attribute, and the
            // writes create them, so two writes make two siblings.
            settings.WriteValue("Servers/Server[@Name='one']", "Port", 1);
            settings.WriteValue("Servers/Server[@Name='two']", "Port", 2);

            // The second argument names the attribute that keys each returned path. The paths come
            // back in the order written and can go straight back into ReadValue.
            string[] paths = settings.GetPaths("Servers/Server", "Name");
            Assert.Equal(new[] { "Servers/Server[@Name='one']", "Servers/Server[@Name='two']" }, paths);
            Assert.Equal(2, settings.ReadValue(paths[1], "Port", 0));
        }

        [Fact]
        public void ASectionIsReadFromItsOwnFileAndReloadSeesChanges()
        {
            // The main file's Editor element carries LoadFromFile naming editor.xml, whose root is
            // Section, and reads under Editor come from that file's content.
            WriteFile("editor.xml", "<Section><Editor><Font Size='12'/></Editor></Section>");
            string path = WriteFile("settings.xml", "<Configuration><Editor LoadFromFile='editor.xml'/><Main Size='1'/></Configuration>");
            XmlFileConfigurationService settings = new XmlFileConfigurationService(path);
            Assert.Equal(12, settings.ReadValue("Editor/Font", "Size", 0));
            // Both an existing element and a new Margin element under the section must survive
            // into a fresh instance.
            settings.WriteValue("Editor/Font", "Size", 14);
            settings.WriteValue("Editor/Margin", "Width", 2);
            XmlFileConfigurationService reread = new XmlFileConfigurationService(path);
            Assert.Equal(14, reread.ReadValue("Editor/Font", "Size", 0));
            Assert.Equal(2, reread.ReadValue("Editor/Margin", "Width", 0));

            // Rewriting the file behind the instance shows that reads come from memory: Size stays
            // 1 until ReloadConfiguration reads the file again.
            WriteFile("settings.xml", "<Configuration><Main Size='2'/></Configuration>");
            Assert.Equal(1, settings.ReadValue("Main", "Size", 0));
            settings.ReloadConfiguration();
            Assert.Equal(2, settings.ReadValue("Main", "Size", 0));
        }

        [Fact]
        public void PluginStartupSettingsAreReadByStage()
        {
            // Stage 1 is listed before stage 0, yet GetPluginsForStage(0) returns First and Also,
            // so the Stage attribute, not position, picks the list.
            string path = WriteFile("settings.xml",
                "<Configuration><Dalledex><Core Mode='ByTypes'>" +
                "<References Path='lib'><Assembly>One.dll</Assembly><Assembly>Two.dll</Assembly></References>" +
                "<Plugins Stage='1'><Plugin>Second</Plugin></Plugins>" +
                "<Plugins Stage='0'><Plugin>First</Plugin><Plugin>Also</Plugin></Plugins>" +
                "<PluginDirectories Stage='0'><Directory>plugins</Directory></PluginDirectories>" +
                "<Ignore><Assembly>skip.dll</Assembly></Ignore>" +
                "</Core></Dalledex></Configuration>");
            XmlFileConfigurationService settings = new XmlFileConfigurationService(path);

            Assert.Equal(PluginLoadMethod.StagedLoadingByTypes, settings.LoadMethod);
            // Each reference joins the References Path, lib, with an assembly name through
            // Path.Combine.
            Assert.Equal(new[] { Path.Combine("lib", "One.dll"), Path.Combine("lib", "Two.dll") }, settings.References);
            // In ByTypes mode the Plugins lists for stages 0 and 1 give 2. After the switch to
            // ByDirectories, only PluginDirectories with stage 0 counts, giving 1.
            Assert.Equal(2, settings.NumberOfStages);
            Assert.Equal(new[] { "First", "Also" }, settings.GetPluginsForStage(0));
            Assert.Equal(new[] { "Second" }, settings.GetPluginsForStage(1));
            Assert.Equal(new[] { "skip.dll" }, settings.GetAssembliesToIgnore());

            // This write saves the file, so the new instance below reads the changed mode.
            settings.WriteValue("Dalledex/Core", "Mode", "ByDirectories");
            XmlFileConfigurationService byDirectories = new XmlFileConfigurationService(path);
            Assert.Equal(1, byDirectories.NumberOfStages);
            Assert.Equal(new[] { "plugins" }, byDirectories.GetDirectoriesForStage(0));
        }

        [Fact]
        public void EachModeGivesItsLoadMethod()
        {
            XmlFileConfigurationService settings = new XmlFileConfigurationService(Path.Combine(Folder, "settings.xml"));
            // With no Mode set, the load method is StagedLoadingByFullyQualifiedTypes.
            Assert.Equal(PluginLoadMethod.StagedLoadingByFullyQualifiedTypes, settings.LoadMethod);
            settings.WriteValue("Dalledex/Core", "Mode", "ByDirectories");
            Assert.Equal(PluginLoadMethod.StagedLoadingByDirectories, settings.LoadMethod);
            settings.WriteValue("Dalledex/Core", "Mode", "ByFullTypes");
            Assert.Equal(PluginLoadMethod.StagedLoadingByFullyQualifiedTypes, settings.LoadMethod);
            // ByFullTypes and ByAssemblyQualifedTypes map to the same load method.
            settings.WriteValue("Dalledex/Core", "Mode", "ByAssemblyQualifedTypes");
            Assert.Equal(PluginLoadMethod.StagedLoadingByFullyQualifiedTypes, settings.LoadMethod);
            settings.WriteValue("Dalledex/Core", "Mode", "ByTypes");
            Assert.Equal(PluginLoadMethod.StagedLoadingByTypes, settings.LoadMethod);
            settings.WriteValue("Dalledex/Core", "Mode", "Sideways");
            // An unknown mode name is stored without complaint and throws ArgumentException only
            // when LoadMethod is read.
            Assert.Throws<ArgumentException>(() => settings.LoadMethod);
        }
    }
}
