// The host's part of a game that shows Torlara's ads: a scene of two billboards, played on the engine stand-in.
using System;
using UnityEngine;
using WelroRo;
using WelroRo.Display;

static class Example
{
    static void Main()
    {
        TorlaraConsole.Enable();
        var developerTexture = new Texture2D(1, 1);
        var billboards = new Renderer[2];
        for (int id = 0; id < billboards.Length; id++)
        {
            var billboard = new GameObject("Billboard " + id);
            billboards[id] = billboard.AddComponent<Renderer>();
            billboards[id].material.mainTexture = developerTexture;
            billboard.AddComponent<TorlaraAdDisplay>().id = id;
        }
        Console.WriteLine("Game data in " + Application.persistentDataPath);
        Torlara.Instance.Init("example-game");
        StandInHost.Play(5);
        for (int id = 0; id < billboards.Length; id++)
        {
            var texture = billboards[id].material.mainTexture;
            var mode = texture == developerTexture ? "DeveloperAssigned" : "TorlaraCampaign";
            Console.WriteLine("Billboard " + id + " shows " + mode + ", texture " + texture.width + "x" + texture.height);
        }
        Torlara.QuitGame();
        Console.WriteLine(StandInHost.Play(10) ? "The game quit." : "The game did not quit.");
    }
}
