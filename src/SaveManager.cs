/*
 * Saves and loads PlayerData as XML under Application.persistentDataPath, keeping one backup: each
 * save first renames playerdata.xml to playerdatabackup.xml, then writes the new file. Loading
 * reads the main file or falls back to the newest XML file in the folder; LoadPlayerBackup
 * restores from the oldest one instead. Every read uses SafeReaderSettings. Awake must run before
 * any other call, since it sets both paths.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

public class SaveManager : MonoBehaviour
{
    /// <summary>
    /// Both paths stay empty until Awake fills them in.
    /// </summary>
    private string playerPath = string.Empty;
    private string backupPath = string.Empty;

    private void Awake()
    {
        playerPath = Application.persistentDataPath + "/playerdata.xml";
        backupPath = Application.persistentDataPath + "/playerdatabackup.xml";
    }

    private static XmlReaderSettings SafeReaderSettings()
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        // With these settings a DTD in the XML raises an XmlException and no external resources
        // are fetched.
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        return settings;
    }

    private void MoveSaveFiles()
    {
        if (File.Exists(playerPath))
        {
            // File.Move throws if the destination exists, so the old backup is deleted first; with
            // no save yet nothing moves and the backup is kept.
            if (File.Exists(backupPath))
                File.Delete(backupPath);
            File.Move(playerPath, backupPath);
        }
    }

    public void SavePlayer(PlayerData pd)
    {
        // The rotation runs before writing, so if serializing fails the previous save still sits
        // intact as the backup.
        MoveSaveFiles();
        XmlSerializer serializer = new XmlSerializer(typeof(PlayerData));
        using (FileStream fs = new FileStream(playerPath, FileMode.Create))
        {
            serializer.Serialize(fs, pd);
            fs.Close();
        }
    }

    public byte[] GetPlayerBytes(PlayerData pd)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(PlayerData));
        MemoryStream ms = new MemoryStream();
        serializer.Serialize(ms, pd);
        // ToArray copies the whole buffer regardless of the stream's position after writing.
        return ms.ToArray();
    }

    public PlayerData LoadPlayer()
    {
        string loadPath = playerPath;
        if (File.Exists(playerPath))
        {
            loadPath = playerPath;
        }
        else
        {
            // This takes whichever XML file in the folder was written last, such as
            // playerdatabackup.xml.
            loadPath = GetPathOfLatestXML();
        }
        XmlSerializer serializer = new XmlSerializer(typeof(PlayerData));
        using (FileStream fs = new FileStream(loadPath, FileMode.Open))
        {
            var pd = serializer.Deserialize(XmlReader.Create(fs, SafeReaderSettings())) as PlayerData;
            fs.Close();
            return pd;
        }
    }

    /// <summary>
    /// Returns the most recently written XML file. It throws if the folder has no XML files.
    /// </summary>
    private string GetPathOfLatestXML()
    {
        DirectoryInfo d = new DirectoryInfo(Application.persistentDataPath + "/");
        FileInfo[] Files = d.GetFiles("*.xml");

        DateTime latestTime = DateTime.MinValue;
        int latestIndex = 0;
        for (int i = 0; i < Files.Length; i++)
        {
            if (Files[i].LastWriteTimeUtc > latestTime)
            {
                latestTime = Files[i].LastWriteTimeUtc;
                latestIndex = i;
            }

        }
        return Files[latestIndex].FullName;
    }

    /// <summary>
    /// With no XML files, Files[0] throws IndexOutOfRangeException; on equal times the first file
    /// listed wins.
    /// </summary>
    private string GetPathOfOldestXML()
    {
        DirectoryInfo d = new DirectoryInfo(Application.persistentDataPath + "/");
        FileInfo[] Files = d.GetFiles("*.xml");

        DateTime oldestTime = DateTime.MaxValue;
        int oldestIndex = 0;
        for (int i = 0; i < Files.Length; i++)
        {
            if (Files[i].LastWriteTimeUtc < oldestTime)
            {
                oldestTime = Files[i].LastWriteTimeUtc;
                oldestIndex = i;
            }

        }
        return Files[oldestIndex].FullName;
    }

    /// <summary>
    /// Restores by overwriting the main save with the oldest file, then reads that file. When the
    /// oldest file is playerdata.xml itself, it is read where it is and nothing is deleted.
    /// </summary>
    public PlayerData LoadPlayerBackup()
    {
        string loadPath = GetPathOfOldestXML();
        // FullName is absolute, so playerPath is made absolute too before comparing.
        if (loadPath != Path.GetFullPath(playerPath))
        {
            if(File.Exists(playerPath))
            {
                File.Delete(playerPath);
            }
            // File.Copy without overwrite needs the delete above.
            File.Copy(loadPath, playerPath);
        }
        XmlSerializer serializer = new XmlSerializer(typeof(PlayerData));
        // Reads from loadPath, the oldest file, whose contents now match the copy at playerPath.
        using (FileStream fs = new FileStream(loadPath, FileMode.Open))
        {
            var pd = serializer.Deserialize(XmlReader.Create(fs, SafeReaderSettings())) as PlayerData;
            fs.Close();
            return pd;
        }
    }

    public PlayerData GetPlayerDataFromBytes(byte[] bytes)
    {
        MemoryStream memStream = new MemoryStream();
        XmlSerializer serializer = new XmlSerializer(typeof(PlayerData));
        memStream.Write(bytes, 0, bytes.Length);
        // Rewinding is needed because Write leaves the position at the end, where the serializer
        // would find no data.
        memStream.Seek(0, SeekOrigin.Begin);
        return (PlayerData)serializer.Deserialize(XmlReader.Create(memStream, SafeReaderSettings()));
    }

    public bool DataExists()
    {
        // A lone backup also counts as existing data, which LoadPlayer can reach through its
        // fallback.
        return File.Exists(playerPath) || File.Exists(backupPath);
    }

    public void DeleteData()
    {
        if (File.Exists(playerPath))
        {
            File.Delete(playerPath);
        }
        if(File.Exists(backupPath))
        {
            File.Delete(backupPath);
        }
    }
}
