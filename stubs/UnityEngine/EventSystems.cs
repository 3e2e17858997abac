// Stand-in for the Unity engine's UI event-system base (UnityEngine.EventSystems.UIBehaviour).
namespace UnityEngine.EventSystems;

public abstract class UIBehaviour : MonoBehaviour { }
