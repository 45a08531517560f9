// Stand-in for UniTask (Cysharp), written from this project's calls; not the package's code.
// Boss.cs imports Cysharp.Threading.Tasks and calls nothing from it; one type makes the namespace exist.
namespace Cysharp.Threading.Tasks
{
    internal static class NamespaceMarker { }
}
