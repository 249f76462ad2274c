/*
 * Builds a carryable installation-module item by cloning an existing item when StatsManager starts
 * and reshaping the clone's prefab. ModuleRegistrationPatch copies the item and its prefab, keeps
 * the prefab inactive and alive across scene loads, reshapes it with ControlModel.Apply, renames
 * it and registers it under AssetName. Apply hides the original renderers, strips every solid
 * collider and grab-collider component, adds a cube-built model with no colliders, and gives the
 * prefab one root BoxCollider sized to that model.
 */
using System;
using System.Linq;
using UnityEngine;

namespace QuotaControl
{
    internal static class ControlModel
    {
        internal static void Apply(GameObject prefab)
        {
            // Expects a "Mesh" child with at least one renderer and a non-trigger collider
            // somewhere in the prefab; Apply throws otherwise.
            MeshRenderer[] original = prefab.transform.Find("Mesh")
                .GetComponentsInChildren<MeshRenderer>(true);
            Material template = original[0].sharedMaterial;
            Collider originalCollider = prefab.GetComponentsInChildren<Collider>(true)
                .First(x => !x.isTrigger);
            int layer = LayerMask.NameToLayer("PhysGrabObject");
            if (layer < 0)
                throw new InvalidOperationException("PhysGrabObject layer missing");
            prefab.layer = layer;
            prefab.tag = "Phys Grab Object";
            // Saved before the old colliders are destroyed so the new root collider keeps the same
            // physics material.
            PhysicsMaterial material = originalCollider.sharedMaterial;

            // The old grab colliders and every solid collider are removed at once, so the root
            // BoxCollider added below is the only solid collider and gets a fresh
            // PhysGrabObjectCollider.
            foreach (MeshRenderer renderer in original) renderer.enabled = false;
            foreach (PhysGrabObjectCollider child in
                prefab.GetComponentsInChildren<PhysGrabObjectCollider>(true))
                UnityEngine.Object.DestroyImmediate(child);
            foreach (Collider old in prefab.GetComponentsInChildren<Collider>(true))
                if (!old.isTrigger) UnityEngine.Object.DestroyImmediate(old);

            GameObject model = new GameObject("Quota Control - Installation Module");
            model.layer = layer;
            model.transform.SetParent(prefab.transform, false);
            // Turned 180° about Y, and scaled to cancel the prefab's lossy scale so part sizes are
            // in metres.
            model.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            Vector3 parentScale = prefab.transform.lossyScale;
            model.transform.localScale = new Vector3(
                1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z);
            Material grayBlack = Material(template, new Color(.16f, .19f, .21f));
            Material blackSteel = Material(template, new Color(.035f, .04f, .045f));
            Material orange = Material(template, new Color(.72f, .43f, .035f));
            Material red = Material(template, new Color(.65f, .055f, .025f));
            void Part(string name, Vector3 position, Vector3 size, Material textured, bool solid)
            {
                GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
                part.name = name;
                part.layer = layer;
                part.transform.SetParent(model.transform, false);
                part.transform.localPosition = position;
                part.transform.localScale = size;
                part.GetComponent<MeshRenderer>().sharedMaterial = textured;
                // Each part's box collider is removed, so collisions come only from the root
                // collider.
                UnityEngine.Object.DestroyImmediate(part.GetComponent<BoxCollider>());
            }

            Part("Case", new Vector3(0f, .105f, 0f), new Vector3(.32f, .21f, .16f), grayBlack, true);
            Part("Front bezel", new Vector3(0f, .105f, -.086f), new Vector3(.29f, .18f, .012f), blackSteel, true);
            Part("Display", new Vector3(-.055f, .14f, -.095f), new Vector3(.13f, .065f, .008f), orange, false);
            Part("Confirm key", new Vector3(.085f, .125f, -.105f), new Vector3(.065f, .055f, .025f), red, true);
            for (int i = 0; i < 3; i++)
                Part("Status bar", new Vector3(-.09f + i * .035f, .14f, -.101f),
                    new Vector3(.018f, .035f, .003f), blackSteel, false);
            for (int i = 0; i < 4; i++)
                Part("Vent", new Vector3(-.095f + i * .045f, .06f, -.096f),
                    new Vector3(.025f, .01f, .005f), grayBlack, false);
            Part("Handle left", new Vector3(-.09f, .23f, 0f),
                new Vector3(.025f, .04f, .035f), blackSteel, true);
            Part("Handle right", new Vector3(.09f, .23f, 0f),
                new Vector3(.025f, .04f, .035f), blackSteel, true);
            Part("Carry handle", new Vector3(0f, .255f, 0f),
                new Vector3(.205f, .025f, .035f), blackSteel, true);

            // Centre of mass goes 6.5 cm and the force grab point 14 cm above the model's base,
            // when those children exist.
            Transform center = prefab.transform.Find("Center of Mass");
            if (center != null)
                center.position = model.transform.TransformPoint(new Vector3(0f, .065f, 0f));
            Transform grab = prefab.transform.Find("Force Grab Point");
            if (grab != null)
                grab.position = model.transform.TransformPoint(new Vector3(0f, .14f, 0f));

            // Box in model space spans y 0 to 0.2675, the top of the carry handle, and z -0.1175
            // to 0.08, from the front of the confirm key to the back of the case. Scaling by the
            // model's local scale converts metres to the prefab's local units.
            BoxCollider root = prefab.AddComponent<BoxCollider>();
            root.center = prefab.transform.InverseTransformPoint(
                model.transform.TransformPoint(new Vector3(0f, .13375f, -.01875f)));
            root.size = Vector3.Scale(new Vector3(.32f, .2675f, .1975f), model.transform.localScale);
            root.sharedMaterial = material;
            prefab.AddComponent<PhysGrabObjectCollider>();
            // Checks that the root still carries PhysGrabObject and the grab tag, and throws if
            // not.
            if (root.GetComponent<PhysGrabObject>() == null || !root.CompareTag("Phys Grab Object"))
                throw new InvalidOperationException("Module does not satisfy native grab contract");
            Log.Info("Control module: root collider with native PhysGrabObject component, tag and layer, no cereal rotation behaviour.");
        }

        /// <summary>
        /// Same recipe as the bollard's Paint: a copy of the template with white textures and
        /// emission off.
        /// </summary>
        private static Material Material(Material template, Color color)
        {
            Material material = new Material(template);
            material.color = color;
            foreach (string texture in new[] { "_MainTex", "_BaseMap", "_BaseColorMap" })
                if (material.HasProperty(texture))
                    material.SetTexture(texture, Texture2D.whiteTexture);
            if (material.HasProperty("_EmissionColor"))
                material.SetColor("_EmissionColor", Color.black);
            material.DisableKeyword("_EMISSION");
            return material;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(StatsManager), "Start")]
    internal static class ModuleRegistrationPatch
    {
        internal const string AssetName = "Item Quota Control Module";

        /// <summary>
        /// Runs after StatsManager.Start and returns without a module if the source item is absent.
        /// The prefab is made inactive before it is reshaped and kept across loads; the dictionary
        /// write replaces any earlier entry under AssetName.
        /// </summary>
        private static void Postfix()
        {
            Item source;
            if (!StatsManager.instance.itemDictionary.TryGetValue("Item Upgrade Player Energy", out source))
            {
                Log.Error("The game item that the installation module is built from is missing.");
                return;
            }
            Item module = UnityEngine.Object.Instantiate(source);
            module.prefab = UnityEngine.Object.Instantiate(source.prefab);
            module.prefab.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(module.prefab);
            ControlModel.Apply(module.prefab);
            module.itemAssetName = AssetName;
            module.itemName = "Quota Control";
            StatsManager.instance.itemDictionary[AssetName] = module;
        }
    }
}
