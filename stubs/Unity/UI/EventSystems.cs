// Stand-in for Unity's UnityEngine.EventSystems (not Unity's code): only the UIBehaviour base that the UI stand-ins derive from.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}
