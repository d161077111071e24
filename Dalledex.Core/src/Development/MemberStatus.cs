/*
 * Records one member's development status together with its documentation notes. Each instance
 * keeps the member's name, declaration string, member kind and owning type, and reads its
 * CompletionStatusAttribute. It then looks up the member's summary and remarks in an XML
 * documentation file. The lookup builds a documentation ID prefix from the member kind and type
 * name and searches with XPath, and the text it finds is trimmed line by line. The status
 * properties read straight through the stored attribute.
 */
using System;
using System.Xml;
using Dalledex.Core.Reflection;
using Dalledex.Core;
using System.Reflection;

namespace Dalledex.Development
{
	/// <summary>
    /// This class contains the information required to determine what constitutes
    /// a member and that members current development status
	/// </summary>
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete, UnitTestedPercent = 100)]
    public class MemberStatus
    {
        string _declaration;
        string _name;
        CompletionStatusAttribute _att;
        string _xmlSummary;
        string _xmlRemarks;
        TypeInformation _typeInfo;
        /// <summary>
        /// Selects the documentation ID prefix used in LoadTypeNotes.
        /// </summary>
        MemberTypes _memberType;

        /// <summary>
        /// Gets the declaration defining this member,
        /// for example, for properties it can be "public string Hi{get;}"
        /// </summary>
        public string Declaration
        {
            get { return _declaration; }
            set { _declaration = value; }
        }

        /// <summary>
        /// Gets the simple name for this type
        /// </summary>
        public string Name
        {
            get { return _name; }
            protected set { _name = value; }
        }

        /// <summary>
        /// Gets the CompletionStatusAttribute detailing this members development status
        /// </summary>
        public CompletionStatusAttribute CompletionStatus
        {
            get { return _att; }
            protected set { _att = value; }
        }

        /// <summary>
        /// Gets the development state (ex:Completed) of the method/class/member
        /// </summary>
        public DevelopmentState State
        {
            get { return _att.State; }
        }

        /// <summary>
        /// Returns the percent done for the given underlying type
        /// </summary>
        public int PercentComplete
        {
            get { return _att.PercentComplete; }
        }

        /// <summary>
        /// Returns the percent of the underlying type Unit Tested.  This is a general
        /// marker, but there is no requirement that the tests must pass when state is completed.
        /// For example, a reason for failures relating to graphics drivers could caues
        /// incorrect failures.  Although this case would still have a 100% tested value and pass,
        /// advanced developers should be able to understand why. (this is not a valid reason 
        /// for failures, only an example)
        /// </summary>
        public int UnitTestedPercent
        {
            get { return _att.UnitTestedPercent; }
        }

        /// <summary>
        /// A string that holds a list of known issues/non-implemented members
        /// </summary>
        public string Notes
        {
            get { return _att.Notes; }
        }

        /// <summary>
        /// The XML serialized XmlDoc summary for this member. (empty if none found)
        /// </summary>
        public string XmlSummary
        {
            get { return _xmlSummary; }
            set { _xmlSummary = value; }
        }

        /// <summary>
        /// The XML serialized XmlDoc remarks for this member. (empty if none found)
        /// </summary>
        public string XmlRemarks
        {
            get { return _xmlRemarks; }
            set { _xmlRemarks = value; }
        }

        /// <summary>
        /// TypeInformation about this specific member
        /// </summary>
        public TypeInformation TypeInformation
        {
            get { return _typeInfo; }
            protected set { _typeInfo = value; }
        }

        /// <summary>
        /// Internal constructor for classes that really suck (and need to have 
        /// properties read in explicity).
        /// </summary>
        protected MemberStatus(Type type, XmlDocument xmlDocNotes)
        {
            // These assignments must come before LoadTypeNotes, which reads Name, _memberType and
            // TypeInformation to build its search key.
            Declaration = type.ToString();
            Name = type.Name;
            // For a Type, MemberType is TypeInfo or NestedType, so LoadTypeNotes falls to its
            // default branch and uses the "T:" prefix with no member suffix.
            _memberType = type.MemberType;
            TypeInformation = new TypeInformation(type);

            CompletionStatus =
                CompletionStatusAttribute.CompletionStatusFromMemberInfo(type);
            LoadTypeNotes(xmlDocNotes);
        }
        
        /// <summary>
        /// Internal constructor used to create derived instances in a single call.
        /// </summary>
        private MemberStatus(string name, string declaration, MemberTypes mt, TypeInformation typeInfo, CompletionStatusAttribute completionStatusAttribute, XmlDocument xmlDocNotes)
        {
            _declaration = declaration;
            _att = completionStatusAttribute;
            _name = name;
            _typeInfo = typeInfo;
            _memberType = mt;

            // Fields are assigned first for the same reason as in the other constructor:
            // LoadTypeNotes depends on them.
            LoadTypeNotes(xmlDocNotes);
        }

        private void LoadTypeNotes(XmlDocument xmlDocNotes)
        {
            // Without a documentation file both notes become empty strings, never null.
            if (xmlDocNotes == null)
            {
                _xmlRemarks = "";
                _xmlSummary = "";
            }
            else
            {
                string idPrefix;
                string memberName = "";
                switch (_memberType)
                {
                    // Constructors share the method prefix, and documentation IDs write their
                    // reflected names .ctor and .cctor as #ctor and #cctor. Example: a property Hi
                    // on type Dalledex.Foo gives "P:" and ".Hi", so the search key becomes
                    // "P:Dalledex.Foo.Hi".
                    case MemberTypes.Constructor: idPrefix = "M:"; memberName = "." + Name.Replace('.', '#'); break;
                    case MemberTypes.Method: idPrefix = "M:"; memberName = "." + Name; break;
                    case MemberTypes.Field: idPrefix = "F:"; memberName = "." + Name; break;
                    case MemberTypes.Property: idPrefix = "P:"; memberName = "." + Name; break;
                    case MemberTypes.Event: idPrefix = "E:"; memberName = "." + Name; break;
                    default: idPrefix = "T:"; break;
                }

                // The ID is the key itself, or the key followed by a parameter list or generic
                // arity, so "M:Dalledex.Foo.Bar(System.String)" matches the key "M:Dalledex.Foo.Bar"
                // but "M:Dalledex.Foo.BarBaz" does not. SelectSingleNode returns the first match in
                // document order, so all overloads get the first one's notes. The path starts below
                // the root element, matching the doc/members/member layout.
                string key = idPrefix + _typeInfo.FullyQualifiedTypeName + memberName;
                string match = "[@name='" + key + "' or starts-with(@name,'" + key + "(') or starts-with(@name,'" + key + "``')]";
                string xPath = "members/member" + match + "/summary";

                FillStringFromNode(
                    xmlDocNotes.DocumentElement.SelectSingleNode(xPath), ref _xmlSummary);

                // Uses the same key, but selects remarks instead of summary.
                xPath = "members/member" + match + "/remarks";
                FillStringFromNode(
                    xmlDocNotes.DocumentElement.SelectSingleNode(xPath), ref _xmlRemarks);
            }
        }

        /// <summary>
        /// Always resets the target first, so a missing node yields an empty string.
        /// </summary>
        private void FillStringFromNode(XmlNode node, ref string str)
        {
            str = "";

            if (node == null)
                return;
            
            //Trim leading and trailing space around notes
            string notes = node.InnerXml.Trim();
            
            //Trim leading and trailing space around newlines inside notes,
            //   ex: \r<     Notes         >\n
            string[] lines = notes.Split('\n');
            // Splitting on '\n' leaves a '\r' at the end of each line that had a Windows line
            // ending, and the per-line Trim removes it. Example: "Gets X\r\n      and Y" becomes
            // "Gets X" + NewLine + "and Y" + NewLine.
            foreach (string line in lines)
            {
                // Every line, the last included, gets a trailing NewLine, so a node with empty
                // content yields a single NewLine rather than an empty string. InnerXml keeps
                // nested tags such as see elements as markup text.
                str += line.Trim() + System.Environment.NewLine;
            }
        }
        
        /// <summary>
        /// Builds a status for any reflected member. The owning type comes from ReflectedType, the
        /// type the member was obtained through, so the documentation key is that type's name
        /// followed by the member name.
        /// </summary>
        static internal MemberStatus CreateFromMemberInfo(MemberInfo member, XmlDocument xmlDocNotes)
        {
            CompletionStatusAttribute csa = CompletionStatusAttribute.CompletionStatusFromMemberInfo(member);
            return new MemberStatus(member.Name, member.ToString(), 
                member.MemberType, new TypeInformation(member.ReflectedType), csa, xmlDocNotes);
        }
    }
}
