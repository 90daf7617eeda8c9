using System.IO;
using Host;
using Xunit;

namespace GameTests
{
    public class HostTests
    {
        [Fact]
        public void HostStartsAnswersTreeAndQuits()
        {
            Boot.Start();
            var output = new StringWriter();
            var commands = new Commands(output);
            Assert.True(commands.Execute("wait 6"));
            Assert.True(commands.Execute("tree"));
            Assert.False(commands.Execute("quit"));
            Assert.Contains("PopupWelcome", output.ToString());
        }

        [Fact]
        public void TheAccountsDropdownsAreChosenByTapsAndKeptAfterReopening()
        {
            var play = new Play();
            play.Login();
            const string Account = "Popups/PopupAccount/m_container";
            play.Do("click Lobby/TopBar/BtnProfile", "wait 2", "click " + Account + "/m_dropdownGender");
            Assert.NotNull(Play.Shown(Account + "/m_dropdownGender/DropdownList/F"));
            play.Do("click " + Account + "/m_dropdownGender/DropdownList/M", "click " + Account + "/m_dropdownYachtClub",
                "click " + Account + "/m_dropdownYachtClub/DropdownList/Royal Ocean Racing Club", "wait 1");
            Assert.Null(Play.Shown(Account + "/m_dropdownGender/DropdownList"));
            // the birth date: a month, a year
            const string Birth = Account + "/m_dropdownsBirthdate";
            Assert.Equal("January", Play.Shown(Birth + "/m_dropdownMonth/Label"));
            Assert.Equal("1990", Play.Shown(Birth + "/m_dropdownYear/Label"));
            play.Do("click " + Birth + "/m_dropdownMonth", "click " + Birth + "/m_dropdownMonth/DropdownList/March", "click " + Birth + "/m_dropdownYear",
                "click " + Birth + "/m_dropdownYear/DropdownList/1985", "wait 1");
            play.Do("click " + Account + "/BtnClose", "wait 2", "click Lobby/TopBar/BtnProfile", "wait 2");
            Assert.Equal("M", Play.Shown(Account + "/m_dropdownGender/Label"));
            Assert.Equal("Royal Ocean Racing Club", Play.Shown(Account + "/m_dropdownYachtClub/Label"));
            Assert.Equal("March", Play.Shown(Birth + "/m_dropdownMonth/Label"));
            Assert.Equal("1985", Play.Shown(Birth + "/m_dropdownYear/Label"));
            // the year unset: no birth date kept
            play.Do("click " + Birth + "/m_dropdownYear", "click " + Birth + "/m_dropdownYear/DropdownList/-", "wait 1",
                "click " + Account + "/BtnClose", "wait 2", "click Lobby/TopBar/BtnProfile", "wait 2");
            Assert.Equal("-", Play.Shown(Birth + "/m_dropdownYear/Label"));
            Assert.Null(Game.Instance.PlayerManager.UserInfos.personal.birthdate);
        }
    }
}
