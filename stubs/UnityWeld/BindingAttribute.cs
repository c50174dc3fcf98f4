// Stand-in for UnityWeld's [Binding]: marks the view-model classes, properties and methods a prefab binds to.
using System;

namespace UnityWeld.Binding
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false)]
    public class BindingAttribute : Attribute { }
}
