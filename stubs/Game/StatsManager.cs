// Stand-in for R.E.P.O.'s StatsManager and Item: the shop's item catalogue and what the team bought.
using System.Collections.Generic;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemAssetName, itemName;
    public GameObject prefab;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();

    private void Awake() => instance = this;

    // The catalogue holds one game item, built as the game's grabbable items are.
    private void Start()
    {
        GameObject prefab = new GameObject("Item Upgrade Player Energy");
        prefab.AddComponent<PhysGrabObject>();
        GameObject Child(string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(prefab.transform, false);
            return child;
        }
        Child("Mesh").AddComponent<MeshRenderer>().sharedMaterial = new Material("_MainTex") { name = "Energy" };
        GameObject collider = Child("Collider");
        collider.AddComponent<BoxCollider>().sharedMaterial = new PhysicsMaterial { name = "Phys Item" };
        collider.AddComponent<PhysGrabObjectCollider>();
        Child("Center of Mass");
        Child("Force Grab Point");
        prefab.SetActive(false);
        Item item = ScriptableObject.CreateInstance<Item>();
        item.itemAssetName = prefab.name;
        item.itemName = "Energy Upgrade";
        item.prefab = prefab;
        itemDictionary[item.itemAssetName] = item;
    }

    public void ItemPurchase(string itemName) =>
        itemsPurchased[itemName] = itemsPurchased.TryGetValue(itemName, out int count) ? count + 1 : 1;
}
