/*
 * Loads assets by path through Resources.Load and keeps each result in a lazily created static
 * dictionary, so a repeat request for the same path skips loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceLoader {

	private static Dictionary<string, UnityEngine.Object> cachedObjects;

	public static T Load<T>( string a_path ) where T : UnityEngine.Object
	{
		if( cachedObjects == null ) { cachedObjects = new Dictionary<string, Object>(); }

		if( cachedObjects.ContainsKey(a_path) )
		{
			return (T)cachedObjects[a_path];
		}
		else
		{
			T obj = Resources.Load<T>( a_path );
			cachedObjects.Add( a_path, obj );
			return obj;
		}
	}
}
