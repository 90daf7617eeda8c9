/*
 * Holds a public list of ButtonScaleOnMouse buttons, reached through the Singleton base.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReducedModeButtonsCollection : Singleton<ReducedModeButtonsCollection>
{
    public List<ButtonScaleOnMouse>  Buttons;
}
