/*
 * Empty subclass; all behavior comes from OverlayPopupsManager, parameterized by itself.
 */
using UnityEngine;

public class InfoPopupManager : OverlayPopupsManager<InfoPopupManager>
{
	
}
