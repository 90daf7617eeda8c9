// Namespaces of the game that first-commit files import (using ...;) without taking any type from them:
// declared here so that those imports stand. Their classes live in the global namespace.

// StringExtension and the other extension classes (Loading.cs)
namespace Helper.Extensions
{
}

// GameSparks requests (RequestAuthenticateUser, RequestBuyCardsPack...)
namespace DataTypes
{
}

// Localization and race prep views (TutorialTextKey, RacePrepOptions...)
namespace VRO
{
}

namespace VRO.AssetBundles
{
}

// Race problems views (OptionBuyer, ProblemDisplayed)
namespace Types
{
}

// Race refresh and fleet image (RefreshManager, RequestGetFleetImage)
namespace Utils
{
}

// Race loading state (StateInGameLoading)
namespace Loading
{
}

// GameSparks requests base (RequestBase)
namespace Services.VSR
{
}

// The data models that RankingDisplay imports (LeaderboardFilter, DataBoatState... live in Services.GameSparks or the global namespace)
namespace DataModels
{
}

// The shared helpers that BoatTrajectoryLine imports
namespace MyCommons
{
}

// The toast-message service that OverlayPopupChat imports (the chat shows no toast)
namespace Services.Toast
{
}
