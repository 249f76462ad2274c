// Plays BepInEx's and the game's part around the plug-in: dotnet run -- <haulGoal> <haul> [--no-module] [--client]
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using UnityEngine;

int goal = int.Parse(args[0]);
ExtractionPoint.levelHaul = int.Parse(args[1]);
bool client = args.Contains("--client");

// BepInEx: finds the plug-in class by its attribute and starts it.
Type pluginType = Assembly.Load("QuotaControl").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
BepInPlugin plugin = pluginType.GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"BepInEx: loading [{plugin.Name} {plugin.Version}].");
GameObject manager = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(manager);
manager.AddComponent(pluginType);

// The game: the shop's catalogue, the purchase, then the level.
new GameObject("Stats Manager").AddComponent<StatsManager>();
Scene.Run(1);
Item module = StatsManager.instance.itemDictionary.Values.FirstOrDefault(i => i.itemName == "Quota Control");
Console.WriteLine($"Shop: {(module != null ? $"{module.itemName} ({module.itemAssetName}) is for sale" : "no Quota Control item")}.");
if (module != null && !args.Contains("--no-module"))
{
    StatsManager.instance.ItemPurchase(module.itemAssetName);
    Console.WriteLine($"Shop: bought {module.itemName}.");
}
SemiFunc.multiplayer = client;
SemiFunc.masterClient = !client;
new GameObject("Level Generator").AddComponent<LevelGenerator>();
Scene.Run(2);
ExtractionPoint point = GameObject.Find("Extraction Point").GetComponent<ExtractionPoint>();
point.Activate(goal);
Console.WriteLine($"Level: extraction point active, haul {ExtractionPoint.levelHaul} of goal {goal}.");
for (int frame = 0; frame < 60 && GameObject.Find("Button interaction surface") == null; frame++) Scene.Run(1);
Scene.Run(45);
Console.WriteLine($"Extraction point before the press: {point.currentState}.");

// The local player looks at the bollard's button and presses Grab.
GameObject button = GameObject.Find("Button interaction surface");
if (button != null)
{
    Transform eye = PlayerController.instance.playerAvatarScript.localCamera.transform;
    eye.position = button.transform.position - button.transform.parent.forward * 1.2f;
    eye.rotation = Quaternion.LookRotation(button.transform.position - eye.position, Vector3.up);
    SemiFunc.keyDown = InputKey.Grab;
    Scene.Run(1);
    SemiFunc.keyDown = null;
    // The room: the client's event goes to the host, the host's back to the client.
    for (int i = 0; i < PhotonNetwork.Raised.Count; i++)
    {
        var (data, receivers) = PhotonNetwork.Raised[i];
        Console.WriteLine($"Photon: event {data.Code} for view {data.CustomData} to {receivers}.");
        SemiFunc.masterClient = receivers == Photon.Realtime.ReceiverGroup.MasterClient;
        PhotonNetwork.NetworkingClient.Receive(data);
        SemiFunc.masterClient = !client;
    }
    Scene.Run(30);
    Color lamp = GameObject.Find("Status LED").GetComponent<MeshRenderer>().sharedMaterial.color;
    Console.WriteLine($"Status lamp: {(lamp.g > lamp.r ? "green" : "red")}.");
}
else Console.WriteLine("No confirmation bollard stands.");
Console.WriteLine($"Extraction point after the press: {point.currentState}.");
