namespace LanveTec.ENFramework
{
	/// <summary>
	/// How a box lays out the boxes it contains.
	/// </summary>
	public enum BoxOrientation
	{
		Horizontal = 0,
		boHorizontal = Horizontal,
		Vertical = 1
	}
}
