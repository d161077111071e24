using System;
using System.Reflection;

namespace Dalledex.Core
{
    /// <summary>
    /// How far the development of a member has come; Completed is another name for Complete.
    /// </summary>
    [CompletionStatus(DevelopmentState.Complete)]
    public enum DevelopmentState
    {
        Unknown,
        Functional,
        Complete,
        Completed = Complete,
    }

    /// <summary>
    /// Marks a type or method with its development state, how complete and how unit tested it is,
    /// and notes on what is missing. Read by MemberStatus.
    /// </summary>
    [Serializable]
    [CompletionStatus(DevelopmentState.Complete)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct |
        AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Method, Inherited = false)]
    public sealed class CompletionStatusAttribute : Attribute
    {
        private DevelopmentState _state;
        private int _percentComplete;
        private int _unitTestedPercent;
        private string _notes;

        /// <summary>
        /// A Complete state is 100 percent complete, any other 0.
        /// </summary>
        public CompletionStatusAttribute(DevelopmentState state)
        {
            _state = state;
            _percentComplete = (state == DevelopmentState.Complete) ? 100 : 0;
        }

        /// <summary>
        /// 100 percent is Complete, less is Functional.
        /// </summary>
        public CompletionStatusAttribute(int percentComplete)
        {
            _percentComplete = percentComplete;
            _state = (percentComplete >= 100) ? DevelopmentState.Complete : DevelopmentState.Functional;
        }

        public DevelopmentState State
        {
            get { return _state; }
        }

        public int PercentComplete
        {
            get { return _percentComplete; }
        }

        public int UnitTestedPercent
        {
            get { return _unitTestedPercent; }
            set { _unitTestedPercent = value; }
        }

        public string Notes
        {
            get { return _notes; }
            set { _notes = value; }
        }

        /// <summary>
        /// Returns the member's own attribute, or one with State Unknown where it has none.
        /// </summary>
        public static CompletionStatusAttribute CompletionStatusFromMemberInfo(MemberInfo member)
        {
            CompletionStatusAttribute attribute = (CompletionStatusAttribute)Attribute.GetCustomAttribute(
                member, typeof(CompletionStatusAttribute), false);
            if (attribute == null)
                return new CompletionStatusAttribute(DevelopmentState.Unknown);
            return attribute;
        }
    }
}
