// Stand-in for the shell's URN type (not this project's code).
namespace UniformResourceName
{
    /// <summary>A uniform resource name: urn:NID:NSS, equal by value.</summary>
    public sealed record Urn(string NamespaceIdentifier, string NamespaceSpecificString)
    {
        public override string ToString() => $"urn:{NamespaceIdentifier}:{NamespaceSpecificString}";
    }
}
