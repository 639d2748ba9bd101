// Stand-in for Unity's pointer events: nothing raycasts here; a host or test calls OnPointerClick itself.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
