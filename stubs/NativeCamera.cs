// Stand-in for the NativeCamera plug-in (the device camera). What the camera takes is a file that the
// host names in picture or video; none by default. Images are decoded with StbImageSharp.
using System.IO;
using StbImageSharp;
using UnityEngine;

public static class NativeCamera {
    public enum Permission { Denied, Granted, ShouldAsk }
    public delegate void CameraCallback(string path);

    /// <summary>The file the next picture or video hands back; null: none is taken.</summary>
    public static string picture, video;

    public static Permission TakePicture(CameraCallback callback) {
        callback(picture);
        return Permission.Granted;
    }

    public static Permission RecordVideo(CameraCallback callback) {
        callback(video);
        return Permission.Granted;
    }

    /// <summary>Decodes a PNG or JPEG into an RGBA texture; null when it can't be read.</summary>
    public static Texture2D LoadImageAtPath(string imagePath) {
        try {
            var image = ImageResult.FromMemory(File.ReadAllBytes(imagePath), ColorComponents.RedGreenBlueAlpha);
            var texture = new Texture2D(image.Width, image.Height);
            texture.LoadRawTextureData(image.Data);
            texture.Apply();
            return texture;
        }
        catch (System.Exception ex) {
            Debug.LogError("Couldn't load image at " + imagePath + ": " + ex.Message);
            return null;
        }
    }
}
