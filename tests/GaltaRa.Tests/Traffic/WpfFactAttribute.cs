using System;
using Xunit;

namespace GaltaRa.Tests.Traffic
{
    /// <summary>
    /// A test that needs the controller, whose WPF-typed fields only a Windows .NET Framework can
    /// load: it is skipped under Mono.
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
