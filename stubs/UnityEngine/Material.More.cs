// Stand-in for UnityEngine.Material.mainTexture (Unity cannot run here): the material's "_MainTex"
// texture property, held with the others and given back.
namespace UnityEngine
{
    public partial class Material
    {
        public Texture mainTexture { get { return Get<Texture>("_MainTex"); } set { SetTexture("_MainTex", value); } }
    }
}
