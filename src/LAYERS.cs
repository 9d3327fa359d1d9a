/// <summary>
/// Unity layer indices not named in Global's layer constants. BOXART_ONLY is the layer only the
/// chest reward camera renders.
/// </summary>
public enum LAYERS
{
	BOXART_ONLY = 16
}
