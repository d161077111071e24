using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Dalledex.Core;

namespace Dalledex.Development
{
    /// <summary>
    /// The development status of a type, with the statuses of the members it declares.
    /// </summary>
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete)]
    public class ClassStatus : MemberStatus
    {
        private List<MemberStatus> _members;

        public ClassStatus(Type type, XmlDocument xmlDocNotes) : base(type, xmlDocNotes)
        {
            _members = new List<MemberStatus>();
            foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance |
                BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                _members.Add(MemberStatus.CreateFromMemberInfo(member, xmlDocNotes));
            }
        }

        public string FullyQualifiedTypeName
        {
            get { return TypeInformation.FullyQualifiedTypeName; }
        }

        /// <summary>
        /// The statuses of the public members that the type declares.
        /// </summary>
        public IList<MemberStatus> Members
        {
            get { return _members; }
        }
    }
}
