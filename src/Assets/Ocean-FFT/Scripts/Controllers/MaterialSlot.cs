namespace Controllers
{
	/// <summary>
	/// Material texture a TextureLoader fills (index into its slot names)
	/// </summary>
	public enum MaterialSlot
	{
		MainTex = 0,
		BumpMap = 1,
	}
}
