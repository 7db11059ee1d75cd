// Stand-in for ReactiveUI.Fody.Helpers, not that library: the [Reactive] marker only. The properties
// already raise their changes by hand, so nothing is woven.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
