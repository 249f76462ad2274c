/*
 * Builds a push-button bollard beside an extraction point out of Unity primitives, finds clear
 * floor next to the extraction platform to stand it on, and turns a local player's aim-and-press
 * on it into a confirm request. Create assembles the bollard hidden and keeps the moving cap, a
 * separate still collider and the lamp material. The owning ExtractionControl calls
 * RefreshVisibility, which retries placement and only shows the bollard once it is placed. Update
 * drives the lamp from the point's state, animates the cap from the time PressFeedback set, and
 * raycasts from the player's camera to catch a press.
 */
using QuotaControl.Domain;
using System.Collections.Generic;
using UnityEngine;

namespace QuotaControl
{
    internal sealed class ConfirmationPanel : MonoBehaviour
    {
        /// <summary>
        /// Owner that supplies the extraction point and the Applies check; set once by Create.
        /// </summary>
        private ExtractionControl control;
        /// <summary>
        /// Every material made by Paint, so that OnDestroy can destroy them; the parts only
        /// reference them through sharedMaterial.
        /// </summary>
        private readonly List<Material> materials = new List<Material>();
        /// <summary>
        /// The visible cap that moves when pressed; rays are tested against buttonCollider, which
        /// does not move.
        /// </summary>
        private Transform button;
        private Collider buttonCollider;
        private Material indicatorMaterial;
        /// <summary>
        /// Colour last applied to the lamp, so Update only rewrites the material when readiness
        /// changes.
        /// </summary>
        private bool indicatorGreen;
        private bool placed;
        /// <summary>
        /// Earliest unscaled time for the next TryPlace attempt.
        /// </summary>
        private float nextPlacement;
        /// <summary>
        /// Makes each placement error log once instead of on every two-second retry.
        /// </summary>
        private bool placementWarning;
        private Vector3 buttonRestPosition;
        /// <summary>
        /// nextPress throttles requests to one per 0.4 s; pressUntil is the end of the 0.32 s press
        /// animation.
        /// </summary>
        private float nextPress;
        private float pressUntil;

        /// <summary>
        /// Falls back to the bollard root when the cap transform is missing.
        /// </summary>
        internal Vector3 ButtonPosition =>
            button != null ? button.position : transform.position;

        /// <summary>
        /// Returns null, after destroying the half-built root, when the point has no renderer with
        /// a material to copy; ExtractionControl.Refresh then calls again on later frames.
        /// </summary>
        internal static ConfirmationPanel Create(ExtractionControl control, ExtractionPoint point)
        {
            // Each primitive keeps its default collider unless a later step destroys it.
            Transform Part(string name, Transform parent, PrimitiveType shape,
                Vector3 position, Vector3 size, Material material)
            {
                GameObject part = GameObject.CreatePrimitive(shape);
                part.name = name;
                part.transform.SetParent(parent, false);
                part.transform.localPosition = position;
                part.transform.localScale = size;
                part.GetComponent<MeshRenderer>().sharedMaterial = material;
                return part.transform;
            }

            GameObject root = new GameObject("Quota Control - Confirmation Bollard");
            // The root follows only the point's yaw, and its scale cancels the parent's lossy
            // scale so part sizes below are in metres; a point scaled 2 gives a root local scale
            // of 0.5.
            root.transform.SetParent(point.transform, false);
            root.transform.rotation =
                Quaternion.Euler(0f, point.transform.eulerAngles.y, 0f);
            Vector3 parentScale = root.transform.lossyScale;
            root.transform.localScale = new Vector3(
                1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z);
            ConfirmationPanel panel = root.AddComponent<ConfirmationPanel>();
            panel.control = control;

            // Assigned by the renderer search below before the first Paint call; Paint reads it
            // through the closure.
            Material source = null;
            Material Paint(Color color)
            {
                // Copies the point's own material so the shader matches the level; textures are
                // swapped for white and emission is cleared so the colour alone shows.
                Material material = new Material(source) { color = color };
                foreach (string texture in new string[] {
                    "_MainTex", "_BaseMap", "_BaseColorMap" })
                    if (material.HasProperty(texture))
                        material.SetTexture(texture, Texture2D.whiteTexture);
                if (material.HasProperty("_EmissionColor"))
                    material.SetColor("_EmissionColor", Color.black);
                material.DisableKeyword("_EMISSION");
                panel.materials.Add(material);
                return material;
            }

            // Takes the first renderer with a material, inactive children included.
            foreach (MeshRenderer renderer in point.GetComponentsInChildren<MeshRenderer>(true))
                if (renderer.sharedMaterial != null)
                { source = renderer.sharedMaterial; break; }
            if (source == null)
            {
                Object.Destroy(root);
                Log.Error("No material for confirmation bollard.");
                return null;
            }
            Material steel = Paint(new Color(0.12f, 0.14f, 0.15f));
            Material red = Paint(new Color(0.43f, 0.105f, 0.055f));
            Material shadow = Paint(new Color(0.035f, 0.04f, 0.035f));
            Material green = Paint(new Color(0.28f, 0.85f, 0.075f));
            Material orange = Paint(new Color(0.9f, 0.48f, 0.03f));
            Material bolt = Paint(new Color(0.38f, 0.39f, 0.35f));

            Part("Bolted foot", root.transform, PrimitiveType.Cube,
                new Vector3(0f, .03f, 0f), new Vector3(.32f, .06f, .3f), steel);
            Part("Post", root.transform, PrimitiveType.Cube,
                new Vector3(0f, .48f, 0f), new Vector3(.105f, .9f, .105f), steel);
            // Four bolts, one per corner at (±0.12, ±0.105).
            for (int side = -1; side <= 1; side += 2)
                for (int front = -1; front <= 1; front += 2)
                    Part("Anchor bolt", root.transform, PrimitiveType.Cylinder,
                        new Vector3(side * .12f, .065f, front * .105f),
                        new Vector3(.027f, .009f, .027f), bolt);
            // Three stripes at x = -0.034, 0 and 0.034, each tilted 25°.
            for (int stripe = 0; stripe < 3; stripe++)
                Part("Warning stripe", root.transform, PrimitiveType.Cube,
                    new Vector3(-.034f + stripe * .034f, .16f, -.054f),
                    new Vector3(.018f, .085f, .003f), orange)
                    .localRotation = Quaternion.Euler(0f, 0f, -25f);

            // Head sits 1 m up, tilted 25° about X so its face leans back toward the viewer.
            Transform head = new GameObject("Angled control head").transform;
            head.SetParent(root.transform, false);
            head.localPosition = new Vector3(0f, 1f, 0f);
            head.localRotation = Quaternion.Euler(25f, 0f, 0f);
            Part("Red housing", head, PrimitiveType.Cube, Vector3.zero,
                new Vector3(.26f, .29f, .1f), red);
            Transform bezel = Part("Button bezel", head, PrimitiveType.Cylinder,
                new Vector3(0f, -.025f, -.064f), new Vector3(.17f, .014f, .17f), shadow);
            bezel.localRotation = Quaternion.Euler(90f, 0f, 0f);
            // The cap sits 2.4 cm further out than the bezel; both cylinders are turned 90° about
            // X so their axes point out of the face.
            Transform physical = Part("PRESS - Confirm quota", head, PrimitiveType.Cylinder,
                new Vector3(0f, -.025f, -.088f), new Vector3(.135f, .018f, .135f), green);
            physical.localRotation = Quaternion.Euler(90f, 0f, 0f);
            panel.button = physical;
            panel.buttonRestPosition = physical.localPosition;
            // The cap loses its own collider so the press animation does not move the hit surface;
            // a sibling copies the cap's rest transform and holds a convex MeshCollider of the
            // same cylinder mesh, which Update compares the ray hit against.
            Object.DestroyImmediate(physical.GetComponent<Collider>());
            Transform interaction = new GameObject("Button interaction surface")
                .transform;
            interaction.SetParent(head, false);
            interaction.localPosition = physical.localPosition;
            interaction.localRotation = physical.localRotation;
            interaction.localScale = physical.localScale;
            MeshCollider physicalCollider = interaction.gameObject.AddComponent<MeshCollider>();
            physicalCollider.sharedMesh = physical.GetComponent<MeshFilter>().sharedMesh;
            physicalCollider.convex = true;
            panel.buttonCollider = physicalCollider;
            // The bezel is wider than the cap and overlaps it, so its collider is removed so that
            // it cannot catch rays aimed at the button.
            Object.DestroyImmediate(bezel.GetComponent<Collider>());
            // Made through Paint so it is owned and destroyed like the others; SetIndicator(false)
            // starts it red.
            panel.indicatorMaterial = Paint(Color.red);
            Part("Status lamp bezel", head, PrimitiveType.Sphere,
                new Vector3(.085f, .1f, -.054f), new Vector3(.041f, .041f, .018f), shadow);
            Transform lamp = Part("Status LED", head, PrimitiveType.Sphere,
                new Vector3(.085f, .1f, -.064f), new Vector3(.03f, .03f, .02f),
                panel.indicatorMaterial);
            Object.DestroyImmediate(lamp.GetComponent<Collider>());
            panel.SetIndicator(false);
            for (int vertical = -1; vertical <= 1; vertical += 2)
                for (int horizontal = -1; horizontal <= 1; horizontal += 2)
                    Part("Panel screw", head, PrimitiveType.Sphere,
                        new Vector3(horizontal * .108f, vertical * .124f, -.051f),
                        new Vector3(.014f, .014f, .009f), bolt);

            // Stays hidden until RefreshVisibility has placed it.
            root.SetActive(false);
            Log.Info("Created concept bollard: red angled housing, green physical button, 1.2m height.");
            return panel;
        }

        /// <summary>
        /// True once TryPlace has succeeded; nothing resets it, so placement happens at most once.
        /// </summary>
        internal bool Ready => placed;

        private void OnDestroy()
        {
            foreach (Material material in materials)
            {
                Object.Destroy(material);
            }
        }

        /// <summary>
        /// Placement waits until the level generator reports Generated and is retried at most every
        /// 2 unscaled seconds; passing false hides the bollard even when placed.
        /// </summary>
        internal void RefreshVisibility(bool visible)
        {
            if (visible && !placed && Time.unscaledTime >= nextPlacement
                && LevelGenerator.Instance != null && LevelGenerator.Instance.Generated)
            {
                nextPlacement = Time.unscaledTime + 2f;
                placed = TryPlace();
            }
            gameObject.SetActive(visible && placed);
        }

        /// <summary>
        /// Returns a box enclosing all eight corners of every mesh's bounds, expressed in the frame
        /// with the given origin and rotation; bit 0, 1 and 2 of i pick the x, y and z sign, so i =
        /// 5 is (+x, -y, +z). With platformOnly only meshes named "Extraction Point" count. When no
        /// mesh qualifies the result is a zero-size box at the origin, which TryPlace's 1 m check
        /// rejects.
        /// </summary>
        private static Bounds Measure(Transform source, Vector3 origin, Quaternion axes,
            bool platformOnly = false)
        {
            bool found = false; Bounds result = new Bounds();
            Quaternion inverseAxes = Quaternion.Inverse(axes);
            foreach (MeshFilter mesh in source.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mesh.sharedMesh == null
                    || (platformOnly && mesh.sharedMesh.name != "Extraction Point")) continue;
                Bounds local = mesh.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 point = inverseAxes * (mesh.transform.TransformPoint(corner) - origin);
                    if (!found) { result = new Bounds(point, Vector3.zero); found = true; }
                    else result.Encapsulate(point);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts only solid colliders that are not part of this bollard, a grabbable object or a
        /// player, so loose items and people neither block nor support the stand.
        /// </summary>
        private bool StaticObstacle(Collider collider) =>
            collider != null && !collider.isTrigger
            && !collider.transform.IsChildOf(transform)
            && collider.GetComponentInParent<PhysGrabObject>() == null
            && collider.GetComponentInParent<PlayerAvatar>() == null;

        /// <summary>
        /// Works in a frame whose +z points from outside back toward the pad, and tries 25 spots
        /// off the pad's max-x edge: gaps of 0.1 to 1 m outward from the pad's outer face, nearest
        /// first, each with lateral offsets 0, ±0.2 and ±0.4 m. A spot is taken when a vertical ray
        /// finds walkable floor, a slightly enlarged box there is free of obstacles, and floor lies
        /// under all four feet.
        /// </summary>
        private bool TryPlace()
        {
            ExtractionPoint point = control.Point;
            if (point.platform == null || buttonCollider == null) return false;
            Vector3 padOrigin = point.platform.position;
            // Without a ramp the reference point is one unit behind the point, which makes outward
            // equal to -forward.
            Vector3 outward = (point.ramp != null
                ? point.ramp.position : padOrigin - point.transform.forward)
                - padOrigin;
            outward.y = 0f;
            // A ramp within 0.1 m horizontally of the pad (squared length under 0.01) gives no
            // usable direction, so -forward is used.
            if (outward.sqrMagnitude < .01f) outward = -point.transform.forward;
            outward.Normalize();
            Quaternion axes = Quaternion.LookRotation(-outward, Vector3.up);
            Bounds pad = Measure(point.platform, padOrigin, axes, true);
            // A pad under 1 m on either horizontal side is treated as a missing chassis mesh.
            if (pad.size.x < 1f || pad.size.z < 1f)
            {
                if (!placementWarning)
                    Log.Error("Extraction chassis mesh missing; stand placement cannot be determined.");
                placementWarning = true;
                return false;
            }
            // The root is rotated first so its measured bounds share the pad's frame; they are
            // measured relative to padOrigin.
            transform.rotation = axes;
            Bounds stand = Measure(transform, padOrigin, axes);
            Vector3 originalPosition = transform.position;
            foreach (float outwardGap in new[] { .1f, .25f, .45f, .7f, 1f })
            {
                foreach (float lateral in new[] { 0f, -.2f, .2f, -.4f, .4f })
                {
                    Vector3 source = new Vector3(pad.max.x + lateral, 0f,
                        pad.min.z - outwardGap - stand.extents.z);
                    // Casts from 1.5 m above the pad's lowest point down 5 m on all layers;
                    // RaycastAll returns hits in no set order, so they are sorted to make the
                    // first qualifying hit the highest floor.
                    RaycastHit[] hits = Physics.RaycastAll(padOrigin + axes * new Vector3(
                        source.x, pad.min.y + 1.5f, source.z), Vector3.down, 5f,
                        ~0, QueryTriggerInteraction.Ignore);
                    System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                    bool found = false; RaycastHit floor = default(RaycastHit);
                    foreach (RaycastHit hit in hits)
                        if (StaticObstacle(hit.collider) && hit.normal.y > .7f) { floor = hit; found = true; break; }
                    if (!found) continue;
                    // Lifts the stand so its bottom is 2.5 cm above the floor hit.
                    source.y = (Quaternion.Inverse(axes) * (floor.point - padOrigin)).y + stand.extents.y + .025f;
                    Vector3 world = padOrigin + axes * source;
                    // Grows the half extents by 4 cm sideways and shrinks them by 1.5 cm
                    // vertically, so with the 2.5 cm lift the box bottom sits 4 cm above the floor
                    // and the floor itself does not count as crowding.
                    Vector3 overlap = stand.extents + new Vector3(.04f, -.015f, .04f);
                    bool crowded = false;
                    foreach (Collider collider in Physics.OverlapBox(world, overlap, axes,
                        ~0, QueryTriggerInteraction.Ignore))
                        if (StaticObstacle(collider)) { crowded = true; break; }
                    if (crowded) continue;
                    // Every foot must be supported, not just the middle.
                    foreach (Vector3 corner in new[] {
                        new Vector3(-1, 0, -1), new Vector3(-1, 0, 1),
                        new Vector3(1, 0, -1), new Vector3(1, 0, 1) })
                    {
                        // Feet are probed at 80% of the stand's half width and depth; each ray
                        // starts 12 cm up and runs 25 cm, so floor up to 13 cm below the hit still
                        // counts.
                        Vector3 probe = floor.point + axes * Vector3.Scale(corner,
                            new Vector3(stand.extents.x * .8f, 0f, stand.extents.z * .8f));
                        bool supported = false;
                        foreach (RaycastHit hit in Physics.RaycastAll(
                            probe + Vector3.up * .12f, Vector3.down, .25f,
                            ~0, QueryTriggerInteraction.Ignore))
                            if (StaticObstacle(hit.collider) && hit.normal.y > .7f)
                            { supported = true; break; }
                        if (!supported) { crowded = true; break; }
                    }
                    if (crowded) continue;
                    // Shifts the root so the measured bounds centre lands on the chosen spot.
                    transform.position = originalPosition + axes * (source - stand.center);
                    Log.Info(string.Format("Bollard placed at {0}; chassis={1}; button={2}.",
                        transform.position, pad.size, ButtonPosition));
                    return true;
                }
            }
            // Logged once; RefreshVisibility keeps retrying every two seconds.
            if (!placementWarning)
                Log.Error(string.Format("No clear stand position. Stand size={0}, pad size={1}, pad center={2}; retrying.",
                    stand.size, pad.size, pad.center));
            placementWarning = true;
            return false;
        }

        /// <summary>
        /// Starts the 0.32 s press animation and plays the point's button sound at the cap.
        /// </summary>
        internal void PressFeedback()
        {
            pressUntil = Time.unscaledTime + .32f;
            control.Point.soundButton.Play(ButtonPosition, 1f, 1f, 1f, 1f);
        }

        /// <summary>
        /// When the shader has emission, the lamp glows at twice its colour.
        /// </summary>
        private void SetIndicator(bool green)
        {
            indicatorGreen = green;
            Color color = green ? new Color(.12f, 1f, .035f) : new Color(1f, .025f, .008f);
            indicatorMaterial.color = color;
            if (indicatorMaterial.HasProperty("_EmissionColor"))
            {
                indicatorMaterial.SetColor("_EmissionColor", color * 2f);
                indicatorMaterial.EnableKeyword("_EMISSION");
            }
        }

        private void Update()
        {
            ExtractionPoint.State state = control.Point.currentState;
            // Green for the states that follow a confirmed haul; red otherwise, including Active.
            bool ready = state == ExtractionPoint.State.Success
                || state == ExtractionPoint.State.Extracting
                || state == ExtractionPoint.State.Surplus
                || state == ExtractionPoint.State.TaxReturn
                || state == ExtractionPoint.State.Complete;
            if (indicatorMaterial != null && ready != indicatorGreen) SetIndicator(ready);

            if (button != null)
            {
                // Age is time since the press began (pressUntil minus 0.32). The cap eases in over
                // 0.07 s, holds to 0.13 s and eases out by 0.32 s. A press at t = 10 gives age
                // 0.035 at t = 10.035, depth SmoothStep(0,1,0.5) = 0.5 and travel 0.0095 m; before
                // any press pressUntil is 0, so depth stays 0.
                float age = .32f - (pressUntil - Time.unscaledTime);
                float depth = age < 0f || age >= .32f ? 0f
                    : age < .07f ? Mathf.SmoothStep(0f, 1f, age / .07f)
                    : age < .13f ? 1f : 1f - Mathf.SmoothStep(0f, 1f, (age - .13f) / .19f);
                // Travel along the housing's own face, not down into the chassis.
                button.localPosition = buttonRestPosition + Vector3.forward * (.019f * depth);
            }
            // Input is only read while the bollard is placed, the point is Active, the feature
            // applies, and the local player's input is not disabled.
            if (!placed || control.Point.currentState != ExtractionPoint.State.Active
                || !control.Applies
                || PlayerController.instance == null
                || PlayerController.instance.InputDisableTimer > 0f) return;
            PlayerAvatar player = PlayerController.instance.playerAvatarScript;
            if (player == null || player.deadSet || player.isDisabled || player.localCamera == null)
                return;
            Transform eye = player.localCamera.GetOverrideTransform();
            RaycastHit hit;
            // The ray must hit the interaction collider itself within 3.5 m; any other solid
            // collider in front blocks the press.
            if (!Physics.Raycast(eye.position, eye.forward, out hit, 3.5f,
                    ~0, QueryTriggerInteraction.Ignore)
                || hit.collider != buttonCollider) return;
            if (Aim.instance != null)
                Aim.instance.SetState(Aim.State.Hand);
            // Grab or Jump both press; the request goes to TeamControl.RequestConfirm, and
            // ExtractionControl.Confirm acts only on the host.
            if (SemiFunc.InputDown(InputKey.Grab) || SemiFunc.InputDown(InputKey.Jump))
            {
                if (Time.unscaledTime >= nextPress)
                {
                    nextPress = Time.unscaledTime + .4f;
                    TeamControl.RequestConfirm(control.Point);
                }
            }
        }
    }
}
