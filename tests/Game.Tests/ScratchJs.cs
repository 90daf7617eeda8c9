using Xunit;
using Xunit.Abstractions;
using UnityEngine;
using GameSparks.StandIn;
namespace GameTests
{
    public class ScratchJs
    {
        readonly ITestOutputHelper o; public ScratchJs(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Scratch()
        {
            var play = new Play();
            play.Login();
            o.WriteLine("state " + Game.Instance.FSM.CurrState);
            Server.SetNetwork(false);
            o.WriteLine(play.Do("wait 2"));
            Game.Instance.GameSparksManager.LoadUserDetails(null, null, null);
            o.WriteLine(play.Do("wait 2", "tree"));
            o.WriteLine("=====RETRY");
            Server.SetNetwork(true);
            o.WriteLine(play.Do("wait 1", "click DisconnectedScreen/m_container/m_btnRetry", "wait 8", "tree"));
            o.WriteLine("state " + Game.Instance.FSM.CurrState);
            o.WriteLine("=====TERMINATED");
            Server.PushSessionTerminated();
            o.WriteLine(play.Do("wait 4", "tree"));
            o.WriteLine("state " + Game.Instance.FSM.CurrState);
            o.WriteLine(play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 8", "tree"));
            o.WriteLine("state " + Game.Instance.FSM.CurrState);
        }
    }
}
