/*
 * Supplies the attribute the compiler needs to let refs to a struct's own fields escape on older
 * frameworks.
 */
namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class UnscopedRefAttribute : Attribute
    {
        public UnscopedRefAttribute() { }
    }
}
