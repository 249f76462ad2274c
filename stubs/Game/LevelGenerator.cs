// Stand-in for R.E.P.O.'s LevelGenerator: builds a small level, then says it is generated.
using Photon.Pun;
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    private void Awake() => Instance = this;

    // A floor, one extraction point turned by 30° with its platform and ramp, and the local player.
    private void Start()
    {
        // Unlike the game's procedural generator, this stub builds one fixed layout in a single
        // Start and only then sets Generated.
        BoxCollider floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.center = new Vector3(0f, -.5f, 0f);
        floor.size = new Vector3(40f, 1f, 40f);

        GameObject station = new GameObject("Extraction Point");
        station.transform.position = new Vector3(2f, 0f, 3f);
        station.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
        station.AddComponent<PhotonView>().ViewID = 1001;
        ExtractionPoint point = station.AddComponent<ExtractionPoint>();
        point.soundButton = new Sound { name = "Extraction Button" };
        point.soundCancel = new Sound { name = "Extraction Cancel" };
        point.platform = new GameObject("Platform").transform;
        point.platform.SetParent(station.transform, false);
        point.platform.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh
        { name = "Extraction Point", bounds = new Bounds(new Vector3(0f, .05f, 0f), new Vector3(2.5f, .1f, 2.5f)) };
        point.platform.gameObject.AddComponent<MeshRenderer>().sharedMaterial =
            new Material("_MainTex", "_EmissionColor") { name = "Extraction Metal" };
        point.ramp = new GameObject("Ramp").transform;
        point.ramp.SetParent(station.transform, false);
        point.ramp.localPosition = new Vector3(0f, 0f, -1.8f);

        GameObject player = new GameObject("Player");
        PlayerController controller = player.AddComponent<PlayerController>();
        controller.playerAvatarScript = player.AddComponent<PlayerAvatar>();
        GameObject eye = new GameObject("Camera");
        eye.transform.SetParent(player.transform, false);
        controller.playerAvatarScript.localCamera = eye.AddComponent<PlayerLocalCamera>();
        Generated = true;
    }
}
