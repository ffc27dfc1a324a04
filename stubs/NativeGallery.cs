// Stand-in for the NativeGallery plug-in (picking from the device's gallery). What is picked is a file
// that the host names in image; none by default.
using UnityEngine;

public static class NativeGallery {
    public enum Permission { Denied, Granted, ShouldAsk }
    public delegate void MediaPickCallback(string path);

    /// <summary>The file the next pick hands back; null: nothing is picked.</summary>
    public static string image;

    public static Permission GetImageFromGallery(MediaPickCallback callback) {
        callback(image);
        return Permission.Granted;
    }

    public static Texture2D LoadImageAtPath(string imagePath) { return NativeCamera.LoadImageAtPath(imagePath); }
}
