/*
 * Draws a fixed grid of wind arrows over the map and turns each one to the wind at its position
 * for the selected forecast hour. The arrows are created on the first frame after the wind manager
 * has started. On every later frame, each arrow's world position is projected to map coordinates,
 * the wind is sampled there and the arrow's rotation is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FixedWindDisplay : MonoBehaviour {


    [SerializeField]
    MapDisplayGrid grid;

    [SerializeField]
	private WindsListController m_windListController;

    [SerializeField]
    GameObject windArrowClone;

    [SerializeField]
    int windArrowsNb;

    List<GameObject> windArrows;

    bool hasInit = false;
	
    private void Awake() {
        hasInit = false;
    }

    void Init(){
        if(hasInit)return;
        windArrows = new List<GameObject>() ;
        // The grid is square, so windArrowsNb is rounded down to a perfect square: 50 gives 7 per
        // side and 49 arrows.
        int arrowsSqrt = Mathf.FloorToInt(Mathf.Sqrt(windArrowsNb));
        float dX = (float)MapDisplayGrid.Width / arrowsSqrt;
        float dY = (float)MapDisplayGrid.Height / arrowsSqrt;

        for(int j = 0; j< arrowsSqrt ; j++){
            for(int i = 0 ; i < arrowsSqrt ; i++){
                // Rows with an odd i are shifted by half a column width in x, which staggers the
                // layout.
                windArrows.Add(Instantiate(windArrowClone, new Vector3((-MapDisplayGrid.Width*.5f) + dX*j + (i%2)*dX*.5f,0,(-MapDisplayGrid.Height * .5f) + dY*i),Quaternion.identity, transform));
            }
        }

        hasInit = true;
    }

    void Update() {
        IWindManager windManager = Game.Instance.WindsManager;
        
        if (windManager == null || !windManager.IsStarted || grid == null || m_windListController == null) return;

        if(!hasInit){
            Init();
        }
        else{
            for(int i = 0 ; i < windArrows.Count ; i ++){
                Vector2 coords = grid.Projection.GetCoordFromWorldPosVec2(windArrows[i].transform.position.x,windArrows[i].transform.position.z);
                float deltaHour = (int)m_windListController.PrevisionTimeSelection + windManager.StartDeltaHours;
                WindData? windData = Game.Instance.WindsManager.GetWindData(coords.y, coords.x, deltaHour);

                if(windData != null){
                    // Atan2(U, V) gives the angle from the V axis towards U, converted to degrees;
                    // the 90° X tilt lays each arrow flat.
                    float angle = Mathf.Atan2(windData.Value.U,windData.Value.V) * 180/Mathf.PI;
                    windArrows[i].transform.rotation = Quaternion.Euler(90f,angle,0);
                }
            }
        }
    }
}
