using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Objects cached on the device as XML files (leg infos, polars, map labels, pending purchases).
/// </summary>
public class LocalStorage
{
  private readonly string m_rootPath;

  /// <summary>
  /// rootPath: folder of the files (null: the application's persistent data folder)
  /// </summary>
  public LocalStorage(string rootPath)
  {
    m_rootPath = rootPath;
  }

  public bool DoesFileExist(string fileName, string folder = null)
  {
    return File.Exists(_GetPath(fileName, folder));
  }

  /// <summary>
  /// Saved object, or null when there is none or it cannot be read
  /// </summary>
  public T LoadObject<T>(string fileName, string folder = null) where T : class
  {
    string path = _GetPath(fileName, folder);
    if (!File.Exists(path)) return null;

    try
    {
      using (FileStream stream = File.OpenRead(path))
      {
        return new XmlSerializer(typeof(T)).Deserialize(stream) as T;
      }
    }
    catch (Exception e)
    {
      Debug.LogWarningFormat("[LocalStorage] Could not load {0}: {1}".ColorTo("ffce00ff"), path, e.Message);
      return null;
    }
  }

  public bool SaveObject<T>(T obj, string fileName, string folder = null) where T : class
  {
    if (obj == null) return false;

    string path = _GetPath(fileName, folder);
    try
    {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      using (FileStream stream = File.Create(path))
      {
        new XmlSerializer(typeof(T)).Serialize(stream, obj);
      }
      return true;
    }
    catch (Exception e)
    {
      Debug.LogWarningFormat("[LocalStorage] Could not save {0}: {1}".ColorTo("ffce00ff"), path, e.Message);
      return false;
    }
  }

  private string _GetPath(string fileName, string folder)
  {
    string root = m_rootPath ?? Application.persistentDataPath;
    return string.IsNullOrEmpty(folder) ? Path.Combine(root, fileName) : Path.Combine(root, folder, fileName);
  }
}
