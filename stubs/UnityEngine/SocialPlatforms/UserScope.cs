// Stand-in for UnityEngine.SocialPlatforms (Unity cannot run here): the game imports the namespace
// and names none of its types; this one type keeps the namespace in being.
namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global = 0, FriendsOnly = 1 }
}
