// The game's data-models namespace, imported by RankingDisplay.
// The data models that RankingDisplay uses (LeaderboardFilter, DataBoatState, Timer...) are declared
// in Services.GameSparks or the global namespace, where their other callers look for them: this
// namespace holds no type of its own.
namespace DataModels
{
}
