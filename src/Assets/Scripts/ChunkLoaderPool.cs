using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of the map's tile loaders (MapDataManager.MaxTileLoaders of them)
/// </summary>
[Serializable]
public class ChunkLoaderPool
{
    private Stack<ChunkLoader> m_loaders = new Stack<ChunkLoader>();

    public int Count
    {
        get { return m_loaders.Count; }
    }

    public void Init(Transform container)
    {
        m_loaders.Clear();
        for (int i = 0; i < MapDataManager.MaxTileLoaders; i++)
        {
            GameObject go = new GameObject("ChunkLoader_" + i);
            go.transform.SetParent(container, false);
            Push(go.AddComponent<ChunkLoader>());
        }
    }

    // A free loader, or null when all are in use
    public ChunkLoader Pull()
    {
        return m_loaders.Count > 0 ? m_loaders.Pop() : null;
    }

    public void Push(ChunkLoader loader)
    {
        if (loader == null || m_loaders.Contains(loader))
            return;
        loader.Clear();
        loader.gameObject.SetActive(false);
        m_loaders.Push(loader);
    }
}
