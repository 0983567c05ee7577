using System;
using Xunit;

namespace GaltaRa.Tests.Traffic
{
    /// <summary>
    /// A test that needs the controller, whose WPF-typed fields Mono cannot load: `dotnet test`
    /// skips it under Mono, and `../shared/wpf-tests` runs it there, with WPF's types loaded from the
    /// reference assemblies and dispatcher calls run inline. On Windows it runs as any test.
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                this.Skip = "The controller's WPF types do not load under Mono.";
            }
        }
    }
}
