/// <summary>
/// Menu screen that shows normally but always hides without animation, whatever flag it is given.
/// </summary>
public class MenuScreenMiracle : MenuScreen
{
	public override void OnSetVisible(bool animate)
	{
		base.OnSetVisible(animate);
	}

	public override void OnSetInvisible(bool animate)
	{
		base.OnSetInvisible(animate: false);
	}
}
