using System;
using GameSparks.Core;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using DataTypes;
using Services.GameSparks;

namespace Services.GameSparks 
{
	/// <summary>
	/// Request to choose the registration pack
	/// </summary>
	public class RequestChooseRegPack : RequestBase<ResponseChooseRegPack> 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Services.GameSparks.RequestChooseRegPack"/> class.
		/// </summary>
		/// <param name="callback">Callback.</param>
		/// <param name="RCErrorHandler">RC error handler.</param>
		/// <param name="GSErrorHandler">GS error handler.</param>
		/// <param name="attributes">Attributes.</param>
		public RequestChooseRegPack( Action<ResponseChooseRegPack> callback, Action<ResponseChooseRegPack> RCErrorHandler = null, Action<ResponseChooseRegPack> GSErrorHandler = null, params GameSparksAttribute[] attributes) : 
		base("Game_ChooseRegPack", callback, 600.0f, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

		public static RequestChooseRegPack Call(Action<ResponseChooseRegPack> callback, int raceId = 0, int legNum = 1, int randomPack = 0, Action<ResponseChooseRegPack> RCErrorHandler = null, Action<ResponseChooseRegPack> GSErrorHandler = null)
		{
			if (raceId > 0 && legNum > 0)
			{
				return new RequestChooseRegPack(callback, RCErrorHandler, GSErrorHandler, new GameSparksAttribute("raceId", raceId), new GameSparksAttribute("legNum", legNum), new GameSparksAttribute("randomPack", randomPack));
			}
			else
			{
				return new RequestChooseRegPack(callback, RCErrorHandler, GSErrorHandler);
			}
			
		}
	}
}
