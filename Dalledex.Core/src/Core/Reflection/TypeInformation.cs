/*
 * Describes a type by its assembly name and full type name without holding the Type itself, so it
 * can be stored and serialized, then resolved again later. PluginService.LoadType does that
 * resolving: it references the assembly and looks the name up. Equality compares both names as
 * strings.
 */
using System;
using System.Reflection;

namespace Dalledex.Core.Reflection
{
    /// <summary>
    /// Represents a typename and the assembly it is in
    /// </summary>
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
    public class TypeInformation : IEquatable<TypeInformation>
    {
		/// <summary>
		/// Initializes a TypeInformation object
		/// </summary>
		/// <param name="type">The type to describe.</param>
		public TypeInformation(Type type)
		{
			_assemblyName = type.Assembly.GetName();
			_fullyQualifiedTypeName = type.FullName;
		}

        private AssemblyName _assemblyName;
        private string _fullyQualifiedTypeName;

        /// <summary>
        /// The name of the Assembly that the type is in
        /// </summary>
        public AssemblyName AssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }

        /// <summary>
        /// The full name of the type
        /// </summary>
        public string FullyQualifiedTypeName
        {
            get { return _fullyQualifiedTypeName; }
            set { _fullyQualifiedTypeName = value; }
        }

        #region IEquatable<TypeInformation> Members
        /// <summary>
        /// Determines if two TypeInformation objects are equal
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public bool Equals(TypeInformation other)
        {
            if (AssemblyName.FullName == other.AssemblyName.FullName && 
                FullyQualifiedTypeName == other.FullyQualifiedTypeName)
                return true;

            return false;
        }
        #endregion
    }
}
