// The game's toast-message service namespace, imported by OverlayPopupChat.
// The chat shows no toast: no type of this namespace is used by the game's files, so it holds none.
namespace Services.Toast
{
}
