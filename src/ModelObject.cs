using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;


public class ModelObject : WorldObject
{
    [SerializeField]
    public NetworkVariable<FixedString512Bytes> modelURL = new NetworkVariable<FixedString512Bytes>();



    public override async void OnNetworkSpawn()
    {
        // Make sure to trigger the base WorldObject OnNetworkSpawn
        base.OnNetworkSpawn();

        Debug.Log($"MODEL_OBJECT CLIENT loading model for {objectName.Value} from {modelURL.Value}");

        GLTFast.GltfBoundsAsset gltf = this.gameObject.AddComponent<GLTFast.GltfBoundsAsset>();
        gltf.LoadOnStartup = false;
        gltf.CreateBoxCollider = true;

        
        // resolve asset URI
        Uri real_uri = await ClientServices.Get().ResourceCache().GetResourceURI(
            new Uri(modelURL.Value.ToString()),
            ClientServices.Get().User().GetToken(), null);

        gltf.InstantiationSettings = new GLTFast.InstantiationSettings();
        gltf.InstantiationSettings.Mask = GLTFast.ComponentType.Mesh | GLTFast.ComponentType.Animation;

        bool success = await gltf.Load(real_uri.AbsolutePath);

        // a model that failed to load gets no collider from its bounds: give it one, so it can still be selected
        if (gameObject.GetComponent<Collider>() == null) gameObject.AddComponent<BoxCollider>();

        // assure the Collider added has isTrigger set to true (non collidable objects dont cause collisions, still allow objects to pass through it)
        gameObject.GetComponent<Collider>().isTrigger = true;

        PostNetworkSpawn();

    }

}
