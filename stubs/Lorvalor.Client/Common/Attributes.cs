// Stand-in for the kiosk client framework's code-review attributes.
using System;
using Lorvalor.Client.Common.Attributes.Enums;

namespace Lorvalor.Client.Common.Attributes.Enums
{
    public enum RevisionCondition { Revised, ProCesko, API_SOHOLD_CHANGE }

    public enum Author { FJ, Seldalia, TN }

    public enum SafetyKind { Confined, MainThreadOnly, WeakConfined, WeakImmutable, WeaklyThreadSafe }
}

namespace Lorvalor.Client.Common.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class RevisedAttribute : Attribute
    {
        public RevisedAttribute(RevisionCondition condition, Author author, string date)
        {
        }

        public RevisedAttribute(RevisionCondition condition, string note, Author author, string date)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ThreadSafetyAttribute : Attribute
    {
        public ThreadSafetyAttribute(SafetyKind kind)
        {
        }
    }
}
