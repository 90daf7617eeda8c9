/*
 * Builds a "Game_GetFleetImage" request for a rectangular map area of one race leg. Call turns the
 * normalized view rectangle in pos into two GSRequestData corner objects, top_left and
 * bottom_right, each holding lat and lon in degrees. The resolution argument is accepted but is
 * not sent.
 */
using GameSparks.Core;
using System;
using UnityEngine;
using Utils;

namespace Services.GameSparks
{
    public class RequestGetFleetImage : RequestBase<ResponseGetFleetImage>
    {
        public RequestGetFleetImage(System.Action<ResponseGetFleetImage> callback, System.Action<ResponseGetFleetImage> RCErrorHandler = null, System.Action<ResponseGetFleetImage> GSErrorHandler = null, params GameSparksAttribute[] attributes)
            : base("Game_GetFleetImage", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
        {
        }

        public static RequestGetFleetImage Call(System.Action<ResponseGetFleetImage> callback,int race_id,
                                         int leg_num, float resolution, Vector4 pos,
                                         System.Action<ResponseGetFleetImage> RCErrorHandler = null, 
                                         System.Action<ResponseGetFleetImage> GSErrorHandler = null)
        {
            // The latitude follows the Gudermannian form 2·atan(e^t) − π/2 and is then rescaled to
            // 0..1. For example, pos.w = 0.5 gives t = 0 and atan(1) = 0.7854, so the result is 0
            // radians, then 90 / 180 = 0.5, and the next step turns that into 0 degrees.
            float leftLat = ((2 * Mathf.Atan(Mathf.Exp((pos.w * 180 - 90) * 0.0349f)) - 1.5708f) * Mathf.Rad2Deg + 90) * (1f / 180);
            float bottomLat = ((2 * Mathf.Atan(Mathf.Exp((pos.y * 180 - 90) * 0.0349f)) - 1.5708f) * Mathf.Rad2Deg + 90) * (1f / 180);

            leftLat = (leftLat - 0.5f) * 180;
            bottomLat = (bottomLat - 0.5f) * 180;

            // C# % keeps the sign of the dividend. For example, pos.x = 0.25 gives −90 and pos.z =
            // 0.75 gives 90.
            float leftLon = ((pos.x - 0.5f) * 360) % 360;
            float rightLon = ((pos.z - 0.5f) * 360) % 360;

            // This handles a view that crosses the ±180 meridian. For example, x = 0.9 gives 144
            // and z = 0.1 gives −144, so the left edge becomes −216 and the span stays 72 degrees
            // wide. Equal values also shift, giving a full 360-degree span.
            if (leftLon >= rightLon) { leftLon -= 360; }


            GSRequestData topLeft = new GSRequestData();
            topLeft.AddNumber("lat", leftLat);
            topLeft.AddNumber("lon", leftLon);

            GSRequestData bottomRight = new GSRequestData();
            bottomRight.AddNumber("lat", bottomLat);
            bottomRight.AddNumber("lon", rightLon);

            RequestGetFleetImage request = new RequestGetFleetImage(callback, RCErrorHandler, GSErrorHandler,
                new GameSparksAttribute("race_id", race_id),
                new GameSparksAttribute("leg_num", leg_num),
                new GameSparksAttribute("top_left", topLeft),
                new GameSparksAttribute("bottom_right", bottomRight)
                );
            return request;
        }
    }
}
