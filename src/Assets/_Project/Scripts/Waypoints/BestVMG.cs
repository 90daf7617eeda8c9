/*
 * Declares BestVMG as a BestVMGBase with itself as the type argument and adds no members.
 */
using GameSparks.Core;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.UI;

public class BestVMG : BestVMGBase<BestVMG>
{
}
