/*
 * Serves plugin start-up settings and general settings from one XML file, and every write is saved
 * to that file before it returns. Plugin queries first read Mode under Dalledex/Core through
 * LoadMethod, which records the load method and marks the plugin information as initialized.
 * NumberOfStages then collects stage paths from PluginDirectories or Plugins according to that
 * method, caches them and sorts them by Stage number. GetPluginsForStage and
 * GetDirectoriesForStage index that sorted cache, so the stage they take is a position, not a
 * Stage value. The IConfigurationService members hand their arguments unchanged to the handler.
 */
namespace Dalledex.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Dalledex.Core;

    /// <summary>
    /// Reads plugin start-up settings from fixed sections under "Dalledex/Core" and passes general
    /// settings straight to an XmlHandler that saves automatically.
    /// </summary>
    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 85, Notes = "Haven't tested reloading or non-directory IPluginStartupConfiguration")]
    public class XmlFileConfigurationService : IConfigurationService, IPluginStartupConfiguration
    {
        /// <summary>
        /// Created with automatic saving, so each write or delete made through this service is
        /// saved to the file at once.
        /// </summary>
        XmlHandler _xmlHandler;
        /// <summary>
        /// Kept so that ReloadConfiguration re-reads the same file.
        /// </summary>
        string _xmlDataStoreName;

        /// <summary>
        /// Set once LoadMethod has run; the plugin accessors check it so that Mode is read and
        /// validated before they read anything else.
        /// </summary>
        bool _pluginInfoInitialized;
        PluginLoadMethod _loadMethod;
        /// <summary>
        /// Stage paths cached by NumberOfStages; null until first built, and ReloadConfiguration
        /// does not clear them.
        /// </summary>
        string[] _stages;

        public XmlFileConfigurationService(string xmlDataStoreName)
        {
            // A null name and an empty name both throw ArgumentNullException.
            if (String.IsNullOrEmpty(xmlDataStoreName)) throw new ArgumentNullException("xmlDataStoreName");
            _xmlDataStoreName = xmlDataStoreName;
            // A missing file is not an error here, because the handler starts an empty document in
            // memory.
            _xmlHandler = new XmlHandler(_xmlDataStoreName, true);
        }

        /// <summary>
        /// Mode is read again on every access, and the result is also stored in _loadMethod, where
        /// NumberOfStages picks the section to read.
        /// </summary>
        public PluginLoadMethod LoadMethod
        {
            get
            {
                // An absent or empty Mode gives the recommended StagedLoadingByFullyQualifiedTypes; an unknown value throws.
                string value = _xmlHandler.ReadValue("Dalledex/Core", "Mode", "");

                switch (value)
                {
                    case "ByDirectories":
                        _loadMethod = PluginLoadMethod.StagedLoadingByDirectories;
                        break;
                    // Both spellings map to StagedLoadingByFullyQualifiedTypes, so either one in the file is accepted.
                    case "ByAssemblyQualifedTypes":
                    case "ByFullTypes":
                        _loadMethod = PluginLoadMethod.StagedLoadingByFullyQualifiedTypes;
                        break;
                    case "ByTypes":
                        _loadMethod = PluginLoadMethod.StagedLoadingByTypes;
                        break;
                    case "":
                        _loadMethod = PluginLoadMethod.StagedLoadingByFullyQualifiedTypes;
                        break;
                    default:
                        throw new ArgumentException("Unknown mode specified in Dalledex/Core", "LoadMethod");
                }

                _pluginInfoInitialized = true;
                return _loadMethod;
            }
        }

        public string[] References
        {
            get
            {
                if (!_pluginInfoInitialized)
                {
                    // Read only for its side effects: an unknown Mode throws here, and _loadMethod
                    // and the initialized flag are set.
                    PluginLoadMethod tmpMethod = this.LoadMethod;
                }

                // Yields one path per References element that has a Path attribute, for example
                // Dalledex/Core/References[@Path='lib'].
                string[] referencePaths = _xmlHandler.GetPaths("Dalledex/Core/References", "Path");
                List<string> assemblyPaths = new List<string>();
                foreach (string path in referencePaths)
                {
                    // An empty Path value falls back to '.'; for example Path='lib' with Assembly
                    // elements a.dll and b.dll yields lib joined to a.dll and lib joined to b.dll
                    // with the platform separator.
                    string processingPath = _xmlHandler.ReadValue(path, "Path", ".");
                    string[] assemblies = _xmlHandler.ReadValueArray<string>(path, "Assembly");
                    for (int i = 0; i < assemblies.Length; i++)
                    {
                        assemblyPaths.Add(Path.Combine(processingPath, assemblies[i]));
                    }
                }

                return assemblyPaths.ToArray();
            }
        }

        public int NumberOfStages
        {
            get
            {
                if (!_pluginInfoInitialized)
                {
                    PluginLoadMethod tmpMethod = this.LoadMethod;
                }

                if (_stages == null)
                {
                    // Only ByDirectories reads PluginDirectories; both type-based modes and the
                    // default share the Plugins section.
                    if (_loadMethod == PluginLoadMethod.StagedLoadingByDirectories)
                        _stages = _xmlHandler.GetPaths("Dalledex/Core/PluginDirectories", "Stage");
                    else
                        _stages = _xmlHandler.GetPaths("Dalledex/Core/Plugins", "Stage");
                }
                
                // Stage paths are ordered by their Stage number, so for example Stage='2' comes
                // before Stage='10'.
                Array.Sort(_stages, (x, y) => _xmlHandler.ReadValue(x, "Stage", 0).CompareTo(_xmlHandler.ReadValue(y, "Stage", 0)));
                // The sort runs on every call, and a Stage attribute that does not parse as an
                // integer is read as 0 and sorts as 0.
                return _stages.Length;
            }
        }

        /// <summary>
        /// stage is a zero-based position in the sorted cache: with Stage values 2 and 10, stage 0
        /// reads the Stage='2' element, and a position past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string[] GetPluginsForStage(int stage)
        {
            if (!_pluginInfoInitialized)
            {
                PluginLoadMethod tmpMethod = this.LoadMethod;
            }

            if (_stages == null)
            {
                // The cache is built through NumberOfStages so that it is sorted before it is
                // indexed.
                int tmpCount = NumberOfStages;
            }
            // Returns the text of each Plugin child in document order, or an empty array when the
            // stage element holds none.
            return _xmlHandler.ReadValueArray<string>(_stages[stage], "Plugin");
        }

        public string[] GetDirectoriesForStage(int stage)
        {
            if (!_pluginInfoInitialized)
            {
                PluginLoadMethod tmpMethod = this.LoadMethod;
            }

            if (_stages == null)
            {
                int tmpCount = NumberOfStages;
            }

            // This uses the same stage cache as plugins, so under a type-based Mode it reads
            // Directory children of Plugins elements.
            return _xmlHandler.ReadValueArray<string>(_stages[stage], "Directory");
        }

        public string[] GetAssembliesToIgnore()
        {
            if (!_pluginInfoInitialized)
            {
                // Mode is still validated here even though the ignore list does not depend on it.
                PluginLoadMethod tmpMethod = this.LoadMethod;
            }

            return _xmlHandler.ReadValueArray<string>("Dalledex/Core/Ignore", "Assembly");
        }

        public void WriteClass<T>(string settingPath, T value) where T: class
        {
            _xmlHandler.WriteClass(settingPath, value);
        }

        public void WriteValue<T>(string settingPath, string valueAttributeName, T value)
            where T : IConvertible
        {
            _xmlHandler.WriteValue(settingPath, valueAttributeName, value);
        }

        public void WriteValueArray<T>(string settingPath, string valueElementName, T[] values)
            where T : IConvertible
        {
            _xmlHandler.WriteValueArray(settingPath, valueElementName, values);
        }

        public T ReadClass<T>(string settingPath) where T : class
        {
            return _xmlHandler.ReadClass<T>(settingPath);
        }

        public T ReadValue<T>(string settingPath, string valueAttributeName, T defaultValue)
            where T : IConvertible
        {
            return _xmlHandler.ReadValue(settingPath, valueAttributeName, defaultValue);
        }

        public T[] ReadValueArray<T>(string settingPath, string valueElementName)
            where T : IConvertible
        {
            return _xmlHandler.ReadValueArray<T>(settingPath, valueElementName);
        }

        public void DeleteElement(string settingPath)
        {
            _xmlHandler.DeleteElement(settingPath);
        }

        public string[] GetPaths(string path, string attributeName)
        {
            return _xmlHandler.GetPaths(path, attributeName);
        }

        public void ReloadConfiguration()
        {
            // Rebuilds the handler's documents from the file; _stages and _loadMethod keep their
            // earlier values, and because the initialized flag stays set the plugin accessors do
            // not read Mode again.
            _xmlHandler.Reload(_xmlDataStoreName);
        }
    }
}
