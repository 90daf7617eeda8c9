// Stand-in for AzureSky_Controller (the Azure[Sky] dynamic sky asset, not part of this source): a
// holder of the sky material that the game's scripts read; no sky is computed here.
using UnityEngine;

public class AzureSky_Controller : MonoBehaviour
{
    public Material Sky_Material;
}
