/*
 * Turns a networked object into a cube, sphere or cylinder when it spawns, built from synced type,
 * colour and texture URL values. Spawn setup gives the object its own Standard material tinted
 * with the synced colour, starts a texture load, picks a built-in mesh, adds a box collider and
 * then calls PostNetworkSpawn. The texture is fetched asynchronously through the client's resource
 * cache and loader, so it may arrive after spawn has finished. Later changes to the texture URL
 * reload the texture, and changes to the colour, texture URL or texture asset values raise the
 * world-object-changed event.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;


public class PrimObject : WorldObject
{
    [SerializeField]
    public NetworkVariable<PrimitiveType> primType = new NetworkVariable<PrimitiveType>();
    [SerializeField]
    public NetworkVariable<Color> primColor = new NetworkVariable<Color>();

    [SerializeField]
    public NetworkVariable<FixedString512Bytes> textureAssetCollectionURL = new NetworkVariable<FixedString512Bytes>();

    [SerializeField]
    public NetworkVariable<FixedString64Bytes> textureAssetID = new NetworkVariable<FixedString64Bytes>();

    [SerializeField]
    public NetworkVariable<FixedString512Bytes> primTextureURL = new NetworkVariable<FixedString512Bytes>();

    /// <summary>
    /// Puts a Standard-shader material into opaque mode: _Mode 0, no alpha blending, depth writes
    /// on, and renderQueue -1 so the shader's own queue is used.
    /// </summary>
    public static void MakeOpaque(Material material)
    {
        material.SetOverrideTag("RenderType", "");
        material.SetFloat("_Mode", 0.0f);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        material.SetInt("_ZWrite", 1);
        material.DisableKeyword("_ALPHATEST_ON");
        material.DisableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = -1;
    }

    /// <summary>
    /// Puts a Standard-shader material into alpha-blended mode: _Mode 3, source-alpha blending, no
    /// depth writes, and queue 3000 so it draws after opaque geometry.
    /// </summary>
    public static void MakeTransparent(Material material)
    {
        material.SetOverrideTag("RenderType", "Transparent");
        material.SetFloat("_Mode", 3.0f);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3000;
    }



    public override void OnNetworkSpawn()
    {
        // Make sure to trigger the base WorldObject OnNetworkSpawn
        base.OnNetworkSpawn();
        textureAssetCollectionURL.OnValueChanged += (FixedString512Bytes oldValue, FixedString512Bytes newValue) => { this.FireWorldObjectChanged(); };

        textureAssetID.OnValueChanged += (FixedString64Bytes oldValue, FixedString64Bytes newValue) => { this.FireWorldObjectChanged(); };

        primColor.OnValueChanged += (Color oldValue, Color newValue) => { this.FireWorldObjectChanged(); };

        // Only a texture URL change reloads the texture, before listeners are told; the other
        // handlers just raise the change event.
        primTextureURL.OnValueChanged += (FixedString512Bytes oldValue, FixedString512Bytes newValue) => {
            UpdateTexture();
            this.FireWorldObjectChanged();
        };

        {

            Debug.Log($"PRIM_OBJECT CLIENT adding mesh for {objectName.Value} from {primType.Value}");

            MeshRenderer renderer = GetComponent<MeshRenderer>();
            // A fresh material per object keeps this object's tint and texture from reaching other
            // renderers.
            renderer.material = new Material(Shader.Find("Standard"));

            renderer.material.color = primColor.Value;

            UpdateTexture();

            MeshFilter filter = GetComponent<MeshFilter>();
            // Any other primitive type, such as Plane, leaves the filter's existing mesh in place.
            switch(primType.Value)
            {
                case PrimitiveType.Cube:
                    filter.mesh = Resources.GetBuiltinResource<Mesh>("Cube.fbx");
                break;
                case PrimitiveType.Sphere:
                    filter.mesh = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");
                break;
                case PrimitiveType.Cylinder:
                    filter.mesh = Resources.GetBuiltinResource<Mesh>("Cylinder.fbx");
                break;
            }

            Collider col = this.gameObject.AddComponent<BoxCollider>();
            // A non-collidable object still gets a trigger collider, so others pass through it but
            // it can still be detected.
            col.isTrigger = !collidable.Value;

        }
        PostNetworkSpawn();
    }

    protected void Update()
    {
    }


    // updates the texture of the object to whatever the texture URL contains
    protected async void UpdateTexture()
    {
        Debug.Log($"PRIM_OBJECT CLIENT setting texture for {objectName.Value} to {primTextureURL.Value}");

        // An empty URL loads nothing and leaves the current texture on the material.
        if (!primTextureURL.Value.IsEmpty)
        {
            // get texture asset from remote server
            var uri_string = primTextureURL.Value.ToString();
            Uri uri = new Uri(uri_string);


            // resolve asset URI
            Uri real_uri = await ClientServices.Get().ResourceCache().GetResourceURI(
                uri,
                ClientServices.Get().User().GetToken(), null);

            
            Texture2D tex = await ClientServices.Get().ResourceLoader().LoadTexture2D(real_uri);
            // Both awaits may finish late. Unity's null check catches an object destroyed
            // meanwhile, and the URL comparison drops stale loads: if the URL goes from A to B and
            // A finishes last, A's texture is discarded.
            if (this == null || primTextureURL.Value.ToString() != uri_string) return;

            MeshRenderer r = GetComponent<MeshRenderer>();
            r.material.mainTexture = tex;
            
        }
        
    }
}
