/*
 * Registers the scripting services with the host's container. It adds one engine factory built on
 * the plug-in's service provider, and creator callbacks that supply IScriptLanguage under string
 * names. "CSharp", "VB" and "VisualBasic" give optimized compilation, and the "-Debug" names give
 * full debug information. "VB" and "VisualBasic" share the same callbacks, as do their "-Debug"
 * forms.
 */
using Dalledex.Core;
using Dalledex.Scripting.Languages;

namespace Dalledex.Scripting
{
    #region Class ScriptEnginePlugin


    [ExposedService(typeof(IScriptLanguage))]
    [ExposedService(typeof(IScriptEngineFactory))]
    class ScriptEnginePlugin : ServicePluginBase
    {
        /// <summary>
        /// Each creator builds a new language object and casts it to T, which every registration
        /// below binds to IScriptLanguage itself.
        /// </summary>
        private T CreateLanguageCSharp<T>(IDalledexRootServiceProvider rootProvider) where T: IScriptLanguage
        {
            IScriptLanguage lang = new Languages.CSharp(true);
            return (T)lang;
        }

        private T CreateLanguageCSharpDebug<T>(IDalledexRootServiceProvider rootProvider) where T : IScriptLanguage
        {
            IScriptLanguage lang = new Languages.CSharp(false);
            return (T)lang;
        }

        private T CreateLanguageVB<T>(IDalledexRootServiceProvider rootProvider) where T : IScriptLanguage
        {
            IScriptLanguage lang = new Languages.VisualBasic(true);
            return (T)lang;
        }

        private T CreateLanguageVBDebug<T>(IDalledexRootServiceProvider rootProvider) where T : IScriptLanguage
        {
            IScriptLanguage lang = new Languages.VisualBasic(false);
            return (T)lang;
        }

        protected override bool RegisterServices(IDalledexServiceContainer serviceContainer)
        {
            // The factory captures base.ServiceProvider, through which it later finds the
            // languages registered below by name.
            serviceContainer.AddService<IScriptEngineFactory>(new ScriptEngineFactory(base.ServiceProvider));


            // The name string is the key a caller must pass to CreateEngine.
            serviceContainer.AddService<IScriptLanguage>(new DalledexServiceCreatorCallback<IScriptLanguage>(CreateLanguageCSharp<IScriptLanguage>), "CSharp");
            serviceContainer.AddService<IScriptLanguage>(new DalledexServiceCreatorCallback<IScriptLanguage>(CreateLanguageCSharpDebug<IScriptLanguage>), "CSharp-Debug");

            serviceContainer.AddService<IScriptLanguage>(new DalledexServiceCreatorCallback<IScriptLanguage>(CreateLanguageVB<IScriptLanguage>), "VB");
            serviceContainer.AddService<IScriptLanguage>(new DalledexServiceCreatorCallback<IScriptLanguage>(CreateLanguageVB<IScriptLanguage>), "VisualBasic");

            serviceContainer.AddService<IScriptLanguage>(new DalledexServiceCreatorCallback<IScriptLanguage>(CreateLanguageVBDebug<IScriptLanguage>), "VB-Debug");
            serviceContainer.AddService<IScriptLanguage>(new DalledexServiceCreatorCallback<IScriptLanguage>(CreateLanguageVBDebug<IScriptLanguage>), "VisualBasic-Debug");

            return true;
        }
    }
    #endregion

}
