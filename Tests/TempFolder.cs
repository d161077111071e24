using System;
using System.IO;
using Dalledex.Configuration;
using Dalledex.Core;

namespace Dalledex.Tests
{
    /// <summary>
    /// A folder of its own for each test, deleted afterwards.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "dalledex-" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Folder);
        }

        protected string WriteFile(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Starts the framework as a program does, from a settings file holding the given
        /// Dalledex/Core element.
        /// </summary>
        protected DalledexRootServiceProvider Start(string coreSettings)
        {
            string path = WriteFile("settings.xml", "<Configuration><Dalledex>" + coreSettings + "</Dalledex></Configuration>");
            return new DalledexRootServiceProvider(new XmlFileConfigurationService(path));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
