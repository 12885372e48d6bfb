// Stand-in for UnityEngine.Playables' PlayableDirector (headless): a timeline holder that plays nothing.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
    }
}
