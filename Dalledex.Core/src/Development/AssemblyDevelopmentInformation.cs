/*
 * Builds a ClassStatus for every class, interface and value type in an assembly, passing each the
 * XML notes document. Both status properties build a fresh list on each read and sort it with
 * SortClassStatus. The sort order is development state first, then percent complete, then
 * unit-tested percent, then full type name, so the most advanced and best-tested types come last.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using System.Xml;
using System.Collections;
using Dalledex.Core;

namespace Dalledex.Development
{
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent=80, Notes="Need to get full information")]
    public class AssemblyDevelopmentInformation
    {
        [Dalledex.Core.CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
        class SortClassStatus : IComparer<ClassStatus>
        {
            /// <summary>
            /// For equal State and PercentComplete, an entry with UnitTestedPercent 25 sorts before
            /// one with 75.
            /// </summary>
            public int Compare(ClassStatus x, ClassStatus y)
            {
                if (x.State < y.State)
                    return -1;
                else if (x.State > y.State)
                    return 1;

                // at this point the states are equal

                if (x.CompletionStatus.PercentComplete < y.CompletionStatus.PercentComplete)
                    return -1;
                else if (x.CompletionStatus.PercentComplete > y.CompletionStatus.PercentComplete)
                    return 1;

                if (x.CompletionStatus.UnitTestedPercent < y.CompletionStatus.UnitTestedPercent)
                    return -1;
                else if (x.CompletionStatus.UnitTestedPercent > y.CompletionStatus.UnitTestedPercent)
                    return 1;

                // The final tiebreak uses a culture-sensitive string comparison, and equal names
                // give 0.
                return (x.FullyQualifiedTypeName.CompareTo(y.FullyQualifiedTypeName));
            }
        }

        private AssemblyName _name;
        private List<ClassStatus>   _status;

        public AssemblyName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public IList<ClassStatus> StatusOfClasses
        {
            get 
            {
                // Copying means sorting never reorders _status and callers cannot change it.
                List<ClassStatus> statuses = new List<ClassStatus>();
                statuses.AddRange(_status);

                statuses.Sort(new SortClassStatus());

                return statuses;
            }
        }

        public IList<ClassStatus> StatusOfKnownClasses
        {
            get 
            {
                List<ClassStatus> statuses = new List<ClassStatus>();
                foreach (ClassStatus status in _status)
                {
                    // Types whose state is Unknown are left out.
                    if (status.State != DevelopmentState.Unknown)
                        statuses.Add(status);
                }

                statuses.Sort(new SortClassStatus());

                return statuses;
            }
        }

        public AssemblyDevelopmentInformation(Assembly assembly, XmlDocument xmlDocNotes)
        {
            _name = new AssemblyName(assembly.FullName);
            _status = new List<ClassStatus>();

            foreach (Type type in assembly.GetTypes())
            {
                // IsEnum adds nothing here, since enums are value types.
                if (type.IsClass || type.IsInterface || type.IsValueType || type.IsEnum)
                    _status.Add(new ClassStatus(type, xmlDocNotes));
            }
        }
    }
}
