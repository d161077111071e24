/*
 * Defines the settings contract that XmlFileConfigurationService fulfils through XmlHandler: each
 * setting is addressed by a slash-separated path, scalar values sit in a named attribute, arrays
 * are repeated child elements, and classes are stored as XML-serialized content of the path's
 * element.
 */
namespace Dalledex.Configuration
{
    using System;

    using Dalledex.Core;

    [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=95)]
    public interface IConfigurationService
    {
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        void WriteClass<T>(string settingPath, T value) where T : class;

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        void WriteValue<T>(string settingPath, string valueAttributeName, T value)
            where T : IConvertible;

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        void WriteValueArray<T>(string settingPath, string valueElementName, T[] values)
            where T : IConvertible;

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        T ReadClass<T>(string settingPath) where T : class;

        /// <summary>
        /// defaultValue comes back when the path or value is missing, and in XmlHandler also when
        /// the text cannot be converted to T.
        /// </summary>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent=100)]
        T ReadValue<T>(string settingPath, string valueAttributeName, T defaultValue)
            where T : IConvertible;

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 100)]
        T[] ReadValueArray<T>(string settingPath, string valueElementName)
            where T : IConvertible;

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 100)]
        void DeleteElement(string settingPath);

        /// <summary>
        /// Returns one keyed path per matching element, and each can be passed as settingPath to
        /// the other calls.
        /// </summary>
        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 0)]
        string[] GetPaths(string path, string attributeName);

        [CompletionStatus(DevelopmentState.Completed, UnitTestedPercent = 0)]
        void ReloadConfiguration();
    }
}
