/*
 * Empty subclass; all behavior comes from OverlayPopupsManager, parameterized by itself.
 */
using UnityEngine;

public class MenuPopupManager : OverlayPopupsManager<MenuPopupManager>
{
	
}
