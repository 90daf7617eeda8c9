/*
 * Tests a string against an email-shaped regular expression; null or empty input gives false.
 */
using System.Text.RegularExpressions;

public static class RegexUtils
{
	public static bool IsValidEmail(string email)
	{
		if (string.IsNullOrEmpty(email))
		{
			return false;
		}

		bool result = Regex.IsMatch(email, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
		return result;
	}
}
