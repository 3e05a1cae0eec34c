/// <summary>
/// Status bar calls with empty bodies, so calling them does nothing.
/// </summary>
public static class StatusBarManager
{
	public static void Show(bool isShow)
	{
	}
	
	public static void BarStyle(int style)
	{
	}
	
	public static void BarAnim(int anim)
	{
	}
}
