namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Marks constructors that set all required members, defined here for .NET Standard 2.0.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Constructor,
        AllowMultiple = false,
        Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class SetsRequiredMembersAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="SetsRequiredMembersAttribute"/> class.</summary>
        public SetsRequiredMembersAttribute()
        {
        }
    }
}
