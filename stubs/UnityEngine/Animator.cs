// Stand-in for UnityEngine.Animator (Unity cannot run here): no controller or animation runs, so it
// never is in a transition and rests in a state whose tag the stand-in keeps.

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        /// <summary>Stand-in only: the tag of the state the animator rests in (no controller is loaded here).</summary>
        public string StateTag = "Idle";

        /// <summary>No controller here: parameters drive no state.</summary>
        public void SetBool(string name, bool value) { }
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(StateTag); }
    }

    public partial struct AnimatorStateInfo
    {
        readonly string m_tag;
        internal AnimatorStateInfo(string tag) { m_tag = tag; }
        public bool IsTag(string tag) { return m_tag == tag; }
    }
}
