// Stand-in for UnityEngine.EventSystems' PointerEventData (headless): which button a pointer event came from.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }
}
