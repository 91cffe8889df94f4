// The start: does the mod loader's part (creates the plugin and calls its private Awake) and the
// game's part (one player, one frame for each line of standard input, naming the keys held).
using System.Reflection;
using CrouchAndCrawlSprint;
using UnityEngine;

var plugin = new CrouchAndCrawlSprint.CrouchAndCrawlSprint();
plugin.GetType().GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);

var player = new PlayerController();
var avatar = new PlayerAvatar();
int frame = 0;
string line;
while ((line = Console.ReadLine()) != null) {
    Input.SetKeys(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>));
    player.Update();
    player.FixedUpdate();
    avatar.CrouchRestUpgrade();
    Console.WriteLine($"frame {++frame}: crawling {CrawlState.IsCrawling}, Crouching {player.Crouching}, " +
        $"CrouchSpeed {player.CrouchSpeed}, EnergyCurrent {player.EnergyCurrent}, " +
        $"upgradeCrouchRestActive {avatar.upgradeCrouchRestActive}");
}
