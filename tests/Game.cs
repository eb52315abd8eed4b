using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game as the start builds it, on a save folder of its own, with what it logs.
/// </summary>
public sealed class Game
{
    public readonly string folder;
    public readonly Scene scene;
    public readonly StringWriter log = new StringWriter(), errors = new StringWriter();

    public Game(string folder = null, int seed = 1)
    {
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
    /// Cash as if earned, through the game's own AddCash.
    /// </summary>
    public Game WithCash(double amount)
    {
        master.AddCash(amount);
        return this;
    }
}
