// Stand-in for UnityEngine.Animator (Unity cannot run here): it holds the parameters the game sets;
// no animation runs, so it never is in a transition and rests in a state whose tag the stand-in keeps.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

        /// <summary>Stand-in only: the tag of the state the animator rests in (no controller is loaded here).</summary>
        public string StateTag = "Idle";

        public void SetBool(string name, bool value) { m_bools[name] = value; }
        public bool GetBool(string name) { return m_bools.TryGetValue(name, out bool v) && v; }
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
