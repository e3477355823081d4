// Stand-in for the Easy.Kit namespace, written for this build: CuppingController.cs has
// `using Easy.Kit;` but uses nothing from it; this type only makes the namespace exist.
namespace Easy.Kit
{
    internal static class NamespaceHolder { }
}
