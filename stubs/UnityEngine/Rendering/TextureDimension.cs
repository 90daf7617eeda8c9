// Stand-in for UnityEngine.Rendering (Unity cannot run here): the one type of it that the game names.
namespace UnityEngine.Rendering
{
    public enum TextureDimension { Tex2D = 2, Cube = 4 }
}
