// Stand-in for Unity UI's InputField, ScrollRect and VerticalLayoutGroup: plain state, no layout or input.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ScrollRect : EventSystems.UIBehaviour
    {
        public float verticalNormalizedPosition;
    }

    public class VerticalLayoutGroup : EventSystems.UIBehaviour
    {
    }
}
