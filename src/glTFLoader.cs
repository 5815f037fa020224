using UnityEngine;
using GLTFast;

using System.Diagnostics;


using TMPro;

/**
 * This is used to load models on braritra,
 * 
 *  OTHER
 * 
 * https://www.khronos.org/
 * https://www.khronos.org/gltf/
 * https://www.khronos.org/gltf/what-is-gltf-saying
 * https://www.khronos.org/assets/uploads/apis/2019-q1-gltf-slidedeck.pdf
 */



public class glTFLoader : MonoBehaviour
{
    // grid system
    Vector3 pos = new Vector3(-Mathf.Floor(RES_X / 2)*STEP_X, 0, -Mathf.Floor(RES_Z / 2) * STEP_Z);

    private const int RES_X = 7;
    private const int RES_Z = 7;
    private const int STEP_X = 3;
    private const int STEP_Z = 3;

    private static string COLLECTION_URL = "http://models.example/library/collections/sample/";

    public void Start()
    {
    }

    public void OnGUI()
    {
    }


    // uses url and spawns at pos
    public void SpawnFromURL(string URL, string name, float scale)
    {
        UnityEngine.Debug.Log(URL);
        if(IsPosValid())
        {
            // create the GameObject that will render it
            GameObject OBJ = new GameObject(name);
            // setup the traspo
            OBJ.transform.position = pos;
            OBJ.transform.rotation = Quaternion.AngleAxis(180, Vector3.up);
            OBJ.transform.localScale = new Vector3(scale, scale, scale);
            // get the GLTFast stuff to do the actual rendering
            GltfAsset gltfAsset = OBJ.AddComponent<GltfAsset>();
            // give it the URL, it then downloads and renders it
            gltfAsset.Url = URL;

            AdvancePos();
        }
    }

    // if it is has a valid x and z
    public bool IsPosValid()
    {
        return 
            Mathf.Abs(pos.x) <= Mathf.Abs(Mathf.Floor(RES_X / 2) * STEP_X) && 
            Mathf.Abs(pos.z) <= Mathf.Abs(Mathf.Floor(RES_Z / 2) * STEP_Z);
    }

    // advances the pos
    public void AdvancePos()
    {
        // advance x
        pos.x += STEP_X;
        // but if its too far
        if (Mathf.Abs(pos.x) > Mathf.Abs(Mathf.Floor(RES_X / 2) * STEP_X))
        {
            pos.x = -Mathf.Floor(RES_X / 2) * STEP_X;
            pos.z += STEP_Z;
        }
    }
}
