using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the start builds it, on a save folder of its own, with what it logs. A folder it
/// made is removed when it is disposed.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly string folder;
    readonly bool ownFolder;
    public readonly Scene scene;
    public readonly StringWriter log = new StringWriter(), errors = new StringWriter();

    public Game(string folder = null, int seed = 1)
    {
        ownFolder = folder == null;
        this.folder = folder ?? Directory.CreateTempSubdirectory("lifesim").FullName;
        Console.SetOut(log);
        Console.SetError(errors);
        UnityEngine.Random.InitState(seed);
        scene = new Scene(this.folder);
    }

    public Master master => scene.Get<Master>();
    public UIHandler ui => scene.Get<UIHandler>();
    public Business business => scene.Get<Business>();
    public StockMarket stocks => scene.Get<StockMarket>();
    public string message => ui.messageText.text;

    public void Run(params string[] lines)
    {
        foreach (string line in lines)
            scene.Run(line);
    }

    /// <summary>
    /// Dates the save in the folder an hour back, as if the game had been closed since; the folder.
    /// </summary>
    public string SavedAnHourAgo()
    {
        string path = Path.Combine(folder, "playerdata.xml");
        string hourAgo = DateTime.UtcNow.AddHours(-1).ToString("o");
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "<timeStamp>[^<]*", "<timeStamp>" + hourAgo));
        return folder;
    }

    /// <summary>
    /// Cash as if earned, through the game's own AddCash.
    /// </summary>
    public Game WithCash(double amount)
    {
        master.AddCash(amount);
        return this;
    }

    public void Dispose()
    {
        if (ownFolder)
            Directory.Delete(folder, true);
    }
}
