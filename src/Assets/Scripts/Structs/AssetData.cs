/*
 * Serializable pair of a tag and a game object name.
 */
using System;

[Serializable]
public struct AssetData
{
    public string tag;
    public string gameObjectName;
}
