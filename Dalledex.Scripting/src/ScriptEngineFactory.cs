/*
 * Hands out script engines and script-object wrappers. CreateEngine looks up an IScriptLanguage by
 * name through the service provider given at construction, so the names the plug-in registers,
 * such as "CSharp" or "VB-Debug", are the valid arguments.
 */
using Dalledex.Core;
using System;

namespace Dalledex.Scripting
{
    internal class ScriptEngineFactory : IScriptEngineFactory
    {
        #region Members
        private IDalledexServiceProvider _provider;
        #endregion

        public ScriptEngineFactory(IDalledexServiceProvider provider)
        {
            _provider = provider;
        }

        #region IScriptEngineFactory Members
        public IScriptEngine CreateEngine(string language)
        {
            IScriptLanguage langObj = _provider.GetService<IScriptLanguage>(language);

            // A language name that was never registered yields null rather than an exception.
            if (langObj == null)
                return null;
            else
                return new ScriptEngine(langObj);
        }

        public IScriptObject CreateScriptObject(object instance)
        {
            return new ScriptObject(instance);
        }

        public IScriptObject CreateScriptObject(object instance, Type type)
        {
            return new ScriptObject(instance, type);
        }
        #endregion
    }
}
