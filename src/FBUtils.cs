/*
 * Fetches Facebook profile pictures as sprites through the Graph API and caches them as PNG files
 * in Unity's temporary cache folder. The file name is the hash code of the Graph query plus .png,
 * so a repeat request for the same user and size loads from disk instead of the network. FBUtils
 * is a plain, lazily created singleton rather than a component.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Facebook.Unity;
using System.IO;

public class FBUtils
{

    private static FBUtils instance;

    // singleton
    public static FBUtils Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FBUtils();
            }

            return instance;
        }
    }

    public void LoadFriendImgFromID(string userID, System.Action<Sprite> callback)
    {
        string graphQuery = GetPictureQuery(userID, 128, 128);

        // Files are named by the query string's hash, so the same user at 128×128 maps to the same
        // cached file.
        if (File.Exists(Path + graphQuery.GetHashCode() + ".png"))
        {
            // This branch calls back at once, and it may pass null if the cached bytes fail to
            // decode.
            callback.Invoke(LoadLocalImage(graphQuery));
        }
        else {
            FB.API(graphQuery, HttpMethod.GET, (IGraphResult result) =>
            {
                // On an error or a missing texture the callback is not called.
                if (result.Error != null)
                {
                    Debug.LogError("" + result.Error + ": for friend " + userID);
                    return;
                }
                else if (result.Texture == null)
                {
                    Debug.Log("LoadFriendImg: No Texture returned");
                    return;
                }

                // success
                Debug.Log("download network sprite successful");

                if (callback != null)
                {
                    byte[] bytes = result.Texture.EncodeToPNG();
                    // The PNG is written before the sprite is built, so the next request for this
                    // user is served from the cache; the sprite's pivot is its bottom-left corner.
                    File.WriteAllBytes(Path + graphQuery.GetHashCode() + ".png", bytes);
                    Sprite newSprite = Sprite.Create(result.Texture, new Rect(0f,0f, result.Texture.width, result.Texture.height), new Vector2(0f,0f));
                    callback.Invoke(newSprite);
                }


            });
        }  
    }

    public string GetPictureQuery(string facebookID, int? width = null, int? height = null, string type = null, bool onlyURL = false)
    {
        // Example: ("123", 128, 128) gives "/123/picture?g&width=128&height=128"; with no options
        // the query is just "/123/picture".
        string query = string.Format("/{0}/picture", facebookID);
        string param = width != null ? "&width=" + width : string.Empty;
        param += height != null ? "&height=" + height : string.Empty;
        param += type != null ? "&type=" + type : string.Empty;
        param += onlyURL ? "&redirect=false" : string.Empty;
        if (param != string.Empty)
            query += "?g" + param;
        return query;
    }

    public string Path
    {
        get
        {
            // The trailing slash lets callers append file names directly.
            return Application.temporaryCachePath + "/";
        }
    }

    private Sprite LoadLocalImage(string url)
    {
        string filePath = Path + url.GetHashCode() + ".png";
        // The 2×2 size is only a starting size; LoadImage resizes the texture to fit the decoded
        // image.
        Texture2D newTexture = new Texture2D(2, 2);
        if (!newTexture.LoadImage(File.ReadAllBytes(filePath))) newTexture = null;

        if (newTexture == null)
        {
            return null;
        }
        Debug.Log("load local sprite successful");
        Sprite newSprite = Sprite.Create(newTexture, new Rect(0f, 0f, newTexture.width, newTexture.height), new Vector2(0f, 0f));
        return newSprite;
    }
}
