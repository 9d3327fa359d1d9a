/*
 * Parses newline-separated rows, each holding a key and a value separated by a tab, into static
 * properties for the latest version and the update links.
 */
using UnityEngine;

public class VersionCheckInfo : MonoBehaviour
{
	public static string latestVersion { get; private set; }
	public static string updateURLiOS { get; private set; }
	public static string updateURLAndroid { get; private set; }

	public static void ReadFromString(string a_data)
	{
		string[] lines = a_data.Split( new char[]{ '\n' } );
		
		for( int rowIndex = 0; rowIndex < lines.Length; rowIndex++ )
		{
			string line = lines[ rowIndex ];
			// Skips blank and whitespace-only rows, including the empty row left by a final
			// newline.
			if( string.IsNullOrEmpty( line.Trim() ) )
			{
				continue;
			}
			
			string[] columns = line.Split( '\t' );

			switch( columns[ 0 ] )
			{
			case "LatestVersion":
				latestVersion = columns[ 1 ];
				break;
			case "UpdateURLiOS":
				updateURLiOS = columns[ 1 ];
				break;
			case "UpdateURLAndroid":
				updateURLAndroid = columns[ 1 ];
				break;
			default:
				// An unknown key stops parsing, but properties already set by earlier rows keep
				// their new values.
				throw new UnityException( "Unhandled key '" + columns[ 0 ] + "' on row " + rowIndex + ".");
			}
		}
	}
}
