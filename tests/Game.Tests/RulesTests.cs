using Xunit;

namespace GameTests
{
    /// <summary>The rules that jobs rest on: validators, parsing and sailing maths.</summary>
    public class RulesTests
    {
        [Theory]
        [InlineData("skipper@example.com", true)]
        [InlineData("first.last-name@sub.example.org", true)]
        [InlineData("skipper.example.com", false)]
        [InlineData("skipper@", false)]
        [InlineData("", false)]
        public void EmailValidation(string email, bool valid)
        {
            Assert.Equal(valid, RegexUtils.IsValidEmail(email));
        }
    }
}
