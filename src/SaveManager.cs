/*
 * Static file helpers for the replay GIF feature: a GIF folder under the persistent data path,
 * created on demand, and a text log of uploaded URLs inside it.
 */
using UnityEngine;
using System.IO;

public class SaveManager 
{
    private const string NewLine = "\r\n";
    private const string LocalGifSubDirectory = "Gifs";
    private const string UploadedGifsFile = "UploadedGIFs.txt";

    public static void SaveGame()
    {
    }

    public static void LoadGame()
    {
    }

    public static string LocalGifDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalGifSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    /// <summary>
    /// Creates the file if it is missing, logging and swallowing any failure, and appends only if
    /// the file then exists. Each entry starts with CRLF, so the file opens with a blank line and
    /// then holds one "date: url" line per upload.
    /// </summary>
    public static void AppendURLToUploadedGifsFile(string url)
    {
        string filePath = Path.Combine(LocalGifDirectory(), UploadedGifsFile);
        if (!File.Exists(filePath))
        {
            try
            {
                FileStream fileStream = File.Create(filePath);
                fileStream.Close();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (File.Exists(filePath))
        {
            File.AppendAllText(filePath, NewLine + System.DateTime.Now.ToShortDateString() + ": " + url);
        }
    }
}
