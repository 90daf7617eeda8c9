using System;

/// <summary>
/// What a spawned magnetable carries: its group id, the source it flies to and the value it adds
/// </summary>
[Serializable]
public struct MagnetableAttributes
{
  public int id;
  public MagnetableSource target;
  public int weight;
}
