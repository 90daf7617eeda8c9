using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Objects cached on the device as XML files (leg infos, polars, map labels, pending purchases): a [Serializable] class
/// keeps all its fields, those behind private setters too (XmlSerializer could not set them).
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
        return new DataContractSerializer(typeof(T)).ReadObject(stream) as T;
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
      // written whole beside the file, then put in its place: a failure leaves the file as it was
      MemoryStream stream = new MemoryStream();
      new DataContractSerializer(typeof(T)).WriteObject(stream, obj);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllBytes(path + ".tmp", stream.ToArray());
      if (File.Exists(path)) File.Replace(path + ".tmp", path, null);
      else File.Move(path + ".tmp", path);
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
