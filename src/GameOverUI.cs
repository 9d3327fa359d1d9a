/*
 * Single-instance game-over panel whose Show call sets the main message text; a second instance
 * throws in Awake.
 */
using UnityEngine;

public class GameOverUI : MonoBehaviour
{
	//------------------------------------------
	// Members

	[SerializeField] UnityEngine.UI.Text	mainText;

	public static GameOverUI		instance;

	//------------------------------------------
	// My Functions

	void Awake()
	{
		if ( instance != null )
		{
			throw new UnityException("Singleton instance already set, can't create multiple instances");
		} 
		else 
			instance = this;
	}

	public void Show( string a_text )
	{
		this.mainText.text = a_text;
	}
}
