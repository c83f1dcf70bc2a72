// Stand-in for the Unity UI Extensions package (UnityEngine.UI.Extensions), not its code: src/ only names the
// namespace (AlrotecWidgetController.cs `using UnityEngine.UI.Extensions;`) and uses none of its types, so this holds
// only an internal marker that makes the namespace exist.
namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceMarker { }
}
