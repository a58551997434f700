// Stand-in for the UWP host API (Windows.UI.Xaml.Markup): the XAML type descriptions the head's generated type table builds
// (nothing parses XAML here, so they are only kept).
using System;
using System.Collections.Generic;

namespace Windows.UI.Xaml.Markup
{
    /// <summary>
    /// These type descriptions only record what they are told: member names are only listed and
    /// enum values only stored, and a user type's ActivateInstance calls its Activator, throwing if
    /// that was never set.
    /// </summary>
    public interface IXamlType
    {
        string FullName { get; }
        Type UnderlyingType { get; }
        IXamlType BaseType { get; }
        object ActivateInstance();
    }

    public class XamlSystemBaseType : IXamlType
    {
        public XamlSystemBaseType(string fullName, Type fullType) { FullName = fullName; UnderlyingType = fullType; }
        public string FullName { get; }
        public Type UnderlyingType { get; }
        public virtual IXamlType BaseType => null;
        public virtual object ActivateInstance() => throw new NotSupportedException(FullName + " is a system type");
    }

    public class XamlUserType : XamlSystemBaseType
    {
        readonly IXamlType baseType;
        readonly List<string> members = new List<string>();
        readonly Dictionary<string, object> enumValues = new Dictionary<string, object>();

        public XamlUserType(object provider, string fullName, Type fullType, IXamlType baseType) : base(fullName, fullType) { this.baseType = baseType; }

        public override IXamlType BaseType => baseType;
        public Func<object> Activator { get; set; }
        public Action<object, object> CollectionAdd { get; set; }
        public string ContentPropertyName { get; private set; }
        public bool IsLocalType { get; private set; }
        public bool IsReturnTypeStub { get; private set; }
        public bool IsBindable { get; private set; }
        public IReadOnlyList<string> MemberNames => members;

        public override object ActivateInstance() => Activator();
        public void SetContentPropertyName(string contentPropertyName) => ContentPropertyName = contentPropertyName;
        public void SetIsLocalType() => IsLocalType = true;
        public void SetIsReturnTypeStub() => IsReturnTypeStub = true;
        public void SetIsBindable() => IsBindable = true;
        public void AddMemberName(string shortName) => members.Add(shortName);
        public void AddEnumValue(string name, object value) => enumValues[name] = value;
    }
}
