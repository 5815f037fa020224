/*
 * Keeps a networked object's replicated properties in step with its local Unity components (audio
 * source, collider, teleport area, mesh renderers) and tells registered listeners whenever any of
 * them change. OnNetworkSpawn attaches change handlers to the NetworkVariables: most handlers only
 * notify listeners, while those bound to a component reapply the new value first. PostNetworkSpawn
 * must then run once to add the TeleportationArea, copy the proximity ranges into the two zones
 * and apply each component-bound value. The constructor builds two ProximityZone objects,
 * published through proximityZones; entering the audio zone can start playback.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

public class WorldObject : NetworkBehaviour
{
    [SerializeField]
    public NetworkVariable<FixedString64Bytes> objectUUID;

    [SerializeField]
    public NetworkVariable<FixedString64Bytes> objectName;

    [SerializeField]
    public NetworkVariable<FixedString4096Bytes> objectText;

    [SerializeField]
    public NetworkVariable<FixedString64Bytes> creator;

    [SerializeField]
    public NetworkVariable<FixedString64Bytes> createdOn;

    [SerializeField]
    public NetworkVariable<FixedString64Bytes> owner;

    [SerializeField]
    public NetworkVariable<bool> locked;

    /// <summary>
    /// When true, UpdateInvisible disables every MeshRenderer found under this object; the object
    /// stays in place and keeps its collider.
    /// </summary>
    [SerializeField]
    public NetworkVariable<bool> invisible;

    [SerializeField]
    public NetworkVariable<bool> packaged;

    [SerializeField]
    public NetworkVariable<FixedString512Bytes> hyperlink;

    [SerializeField]
    public NetworkVariable<FixedString512Bytes> audiosourceAssetCollectionURL;

    [SerializeField]
    public NetworkVariable<FixedString64Bytes> audiosourceAssetID;

    [SerializeField]
    public NetworkVariable<FixedString512Bytes> audiosourceURL;

    [SerializeField]
    public NetworkVariable<bool> loopPlayback;

    [SerializeField]
    public NetworkVariable<bool> audioAutoplay;

    [SerializeField]
    public NetworkVariable<float> volume;

    [SerializeField]
    public NetworkVariable<float> audioMinDistance;

    [SerializeField]
    public NetworkVariable<float> audioMaxDistance;

    /// <summary>
    /// When false, the collider becomes a trigger and the teleport area is disabled, so users
    /// neither bump into the object nor teleport onto it.
    /// </summary>
    [SerializeField]
    public NetworkVariable<bool> collidable;

    [SerializeField]
    public NetworkVariable<bool> contentOnInteraction;

    [SerializeField]
    public NetworkVariable<bool> contentOnProximity;

    /// <summary>
    /// Mirrored into contentProximityZone.range both in PostNetworkSpawn and whenever the value
    /// changes.
    /// </summary>
    [SerializeField]
    public NetworkVariable<float> contentOnProximityDistance;

    [SerializeField]
    public NetworkVariable<bool> audioOnInteraction;

    [SerializeField]
    public NetworkVariable<bool> audioOnProximity;

    /// <summary>
    /// Mirrored into audioProximityZone.range the same way as the content distance.
    /// </summary>
    [SerializeField]
    public NetworkVariable<float> audioOnProximityDistance;

    readonly private ProximityZone contentProximityZone;

    readonly private ProximityZone audioProximityZone;

    /// <summary>
    /// Listeners are called in the order they were added; the list keeps duplicates.
    /// </summary>
    readonly private List<WorldObjectListener> listeners = new List<WorldObjectListener>();

    /// <summary>
    /// readonly only stops the field from being reassigned; other code can still add or remove
    /// zones in the list.
    /// </summary>
    readonly public List<ProximityZone> proximityZones = new List<ProximityZone>();

    /// <summary>
    /// The delegates capture this, so this.name is read when a zone fires, not when the zone is
    /// built; the content zone only logs, while audio entry goes through
    /// OnAudioProximityZoneEntered so it can respect audioOnProximity.
    /// </summary>
    public WorldObject()
    {
        contentProximityZone = new ProximityZone();
        contentProximityZone.tag = "content";
        contentProximityZone.onProximityZoneEnter =
            delegate ()
            {
                Debug.Log("Proximity zone enter, content, " + this.name);
            };
        contentProximityZone.onProximityZoneExit =
            delegate ()
            {
                Debug.Log("Proximity zone exit, content, " + this.name);
            };
        proximityZones.Add(contentProximityZone);

        audioProximityZone = new ProximityZone();
        audioProximityZone.tag = "audio";
        audioProximityZone.onProximityZoneEnter = delegate () { this.OnAudioProximityZoneEntered(); };
        audioProximityZone.onProximityZoneExit =
            delegate ()
            {
                Debug.Log("Proximity zone exit, audio, " + this.name);
            };
        proximityZones.Add(audioProximityZone);
    }

    /// <summary>
    /// Assumes an AudioSource on the same GameObject and plays whatever clip it holds at the time,
    /// which may still be none if UpdateAudiosourceURL has not finished loading.
    /// </summary>
    public void StartAudioPlayback()
    {
        AudioSource audioSource = this.GetComponent<AudioSource>();
        audioSource.Play();
    }

    public void StopAudioPlayback()
    {
        AudioSource audioSource = this.GetComponent<AudioSource>();
        audioSource.Stop();
    }

    /// <summary>
    /// Selection is always logged, but playback starts only when audioOnInteraction is set; nothing
    /// here stops it again.
    /// </summary>
    public void OnObjectSelected()
    {
        Debug.Log("Object selected, " + this.name);

        if (audioOnInteraction.Value)
        {
            this.StartAudioPlayback();
        }
    }

    /// <summary>
    /// Proximity counterpart of OnObjectSelected, gated by audioOnProximity instead of
    /// audioOnInteraction.
    /// </summary>
    protected void OnAudioProximityZoneEntered()
    {
        Debug.Log("Proximity zone enter, audio, " + this.name);

        if (audioOnProximity.Value)
        {
            this.StartAudioPlayback();
        }
    }

    public void OnMouseEnter()
    {
    }

    public void OnMouseExit()
    {
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // NetworkVariable values have already been synchronized when spawn runs, so the logged
        // values and the name below reflect the server's state.
        Debug.Log(String.Format("WORLD_OBJECT CLIENT NetworkSpawn {0} {1} {2} {3}", objectUUID.Value, objectName.Value, creator.Value, owner.Value));

        // Set only here; a later change to objectName notifies listeners but does not rename the
        // GameObject.
        gameObject.name = objectName.Value.ToString();

        // Each handler ignores previousValue and reads the current values through the fields;
        // createdOn, packaged and hyperlink get no handler, so changes to them notify no one.
        objectUUID.OnValueChanged += delegate (FixedString64Bytes previousValue, FixedString64Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        objectName.OnValueChanged += delegate (FixedString64Bytes previousValue, FixedString64Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        objectText.OnValueChanged += delegate (FixedString4096Bytes previousValue, FixedString4096Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        creator.OnValueChanged += delegate (FixedString64Bytes previousValue, FixedString64Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        owner.OnValueChanged += delegate (FixedString64Bytes previousValue, FixedString64Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        locked.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.FireWorldObjectChanged();
        };

        audiosourceAssetCollectionURL.OnValueChanged += delegate (FixedString512Bytes previousValue, FixedString512Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        audiosourceAssetID.OnValueChanged += delegate (FixedString64Bytes previousValue, FixedString64Bytes newValue) {
            this.FireWorldObjectChanged();
        };

        contentOnInteraction.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.FireWorldObjectChanged();
        };

        contentOnProximity.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.FireWorldObjectChanged();
        };

        audioOnInteraction.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.FireWorldObjectChanged();
        };

        audioOnProximity.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.FireWorldObjectChanged();
        };

        contentOnProximityDistance.OnValueChanged += delegate (float previousValue, float newValue) {
            // The range is updated before listeners are told, so a listener reading the zone sees
            // the new distance.
            contentProximityZone.range = newValue;
            this.FireWorldObjectChanged();
        };

        audioOnProximityDistance.OnValueChanged += delegate (float previousValue, float newValue) {
            audioProximityZone.range = newValue;
            this.FireWorldObjectChanged();
        };

        invisible.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.UpdateInvisible();
            this.FireWorldObjectChanged();
        };

        audiosourceURL.OnValueChanged += delegate (FixedString512Bytes previousValue, FixedString512Bytes newValue) {
            // UpdateAudiosourceURL is async void and is not awaited, so listeners are notified
            // before the new clip has loaded.
            this.UpdateAudiosourceURL();
            this.FireWorldObjectChanged();
        };

        loopPlayback.OnValueChanged += delegate (bool previousValue, bool newValue) {
            UpdateLoopPlayback();
            this.FireWorldObjectChanged();
        };

        audioAutoplay.OnValueChanged += delegate (bool previousValue, bool newValue) {
            UpdateAudioAutoplay();
            this.FireWorldObjectChanged();
        };

        volume.OnValueChanged += delegate (float previousValue, float newValue) {
            UpdateVolume();
            this.FireWorldObjectChanged();
        };

        audioMinDistance.OnValueChanged += delegate (float previousValue, float newValue) {
            UpdateMinDistance();
            this.FireWorldObjectChanged();
        };

        audioMaxDistance.OnValueChanged += delegate (float previousValue, float newValue) {
            UpdateMaxDistance();
            this.FireWorldObjectChanged();
        };

        collidable.OnValueChanged += delegate (bool previousValue, bool newValue) {
            this.UpdateCollidability();
            this.FireWorldObjectChanged();
        };
    }

    public virtual void PostNetworkSpawn()
    {
        // Must come before UpdateCollidability below, which looks up this component and would fail
        // to find it otherwise.
        var teleportationArea = this.gameObject.AddComponent<TeleportationArea>();
        // An interaction-layer mask of -1 has every bit set, so interactors on any layer can
        // teleport here.
        teleportationArea.interactionLayers = -1;
        // Ranges are copied once here because the change handlers only fire on later updates, not
        // for the values already present at spawn.
        this.contentProximityZone.range = contentOnProximityDistance.Value;
        this.audioProximityZone.range = audioOnProximityDistance.Value;
        this.UpdateInvisible();
        this.UpdateAudiosourceURL();
        this.UpdateLoopPlayback();
        this.UpdateAudioAutoplay();
        this.UpdateVolume();
        this.UpdateMinDistance();
        this.UpdateMaxDistance();
        this.UpdateCollidability();
    }

    public void AddWorldObjectListener(WorldObjectListener listener)
    {
        // Adding the same listener twice means it is notified twice per change.
        this.listeners.Add(listener);
    }

    public void RemoveWorldObjectListener(WorldObjectListener listener)
    {
        // Removes only the first matching entry, so a listener added twice has to be removed
        // twice.
        this.listeners.Remove(listener);
    }

    /// <summary>
    /// Notify listeners of a change to the object
    /// </summary>
    protected void FireWorldObjectChanged()
    {
        // Listeners must not add or remove listeners from inside OnWorldObjectChanged, because
        // changing a List while it is being enumerated throws.
        foreach (WorldObjectListener listener in this.listeners)
        {
            listener.OnWorldObjectChanged(this);
        }
    }

    /// <summary>
    /// An empty URL leaves the current clip as it is; otherwise the URL is resolved through the
    /// resource cache with the user's token, then loaded as an AudioClip.
    /// </summary>
    protected async void UpdateAudiosourceURL()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting audio source for {0} to {1}", objectName.Value, audiosourceURL.Value));

        if (!audiosourceURL.Value.IsEmpty)
        {
            string uriString = audiosourceURL.Value.ToString();
            var uri = new Uri(uriString);
            var realURI = await ClientServices.Get().ResourceCache().GetResourceURI(uri, ClientServices.Get().User().GetToken(), null);
            AudioClip clip = await ClientServices.Get().ResourceLoader().LoadAudioClip(realURI);
            // After the awaits, this == null uses Unity's equality and is true if the object was
            // destroyed during loading; the string check drops stale results, e.g. URL set to A
            // then B, and A's clip arrives after B was set, so A is discarded.
            if (this == null || audiosourceURL.Value.ToString() != uriString) return;

            AudioSource audioSource = this.GetComponent<AudioSource>();
            audioSource.clip = clip;

            // The new clip follows audioAutoplay straight away, so a non-autoplay object ends up
            // stopped even if the previous clip was playing.
            if (audioAutoplay.Value)
            {
                audioSource.Play();
            }
            else
            {
                audioSource.Stop();
            }
        }
    }

    protected void UpdateLoopPlayback()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting audio source looping for {0} to {1}", objectName.Value, loopPlayback.Value));

        AudioSource audioSource = this.GetComponent<AudioSource>();
        audioSource.loop = loopPlayback.Value;
    }

    protected void UpdateAudioAutoplay()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting audio autoplay for {0} to {1}", objectName.Value, audioAutoplay.Value));

        AudioSource audioSource = this.GetComponent<AudioSource>();

        // Turning autoplay on does not restart a clip that is already playing; turning it off
        // stops playback, including playback started by selection or proximity.
        if (audioAutoplay.Value)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
        else
        {
            audioSource.Stop();
        }
    }

    protected void UpdateVolume()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting audio source volume for {0} to {1}", objectName.Value, volume.Value));

        AudioSource audioSource = this.GetComponent<AudioSource>();
        audioSource.volume = volume.Value;
    }

    protected void UpdateMinDistance()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting audio source audioMinDistance for {0} to {1}", objectName.Value, audioMinDistance.Value));

        AudioSource audioSource = this.GetComponent<AudioSource>();
        audioSource.minDistance = audioMinDistance.Value;
    }

    protected void UpdateMaxDistance()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting audio source max distance for {0} to {1}", objectName.Value, audioMaxDistance.Value));

        AudioSource audioSource = this.GetComponent<AudioSource>();
        audioSource.maxDistance = audioMaxDistance.Value;
    }

    protected void UpdateCollidability()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting collidability for {0} to {1}", objectName.Value, collidable.Value));

        Collider collider = this.GetComponent<Collider>();
        // The collider stays enabled either way: with collidable false, isTrigger is true, so it
        // still reports trigger overlaps but no longer blocks movement.
        collider.isTrigger = !collidable.Value;

        var teleportArea = this.GetComponent<TeleportationArea>();
        teleportArea.enabled = collidable.Value;
    }

    protected void UpdateInvisible()
    {
        Debug.Log(String.Format("WORLD_OBJECT CLIENT setting invisible for {0} to {1}", objectName.Value, invisible.Value));

        // GetComponentsInChildren without arguments skips inactive children, and renderers added
        // later are not touched until invisible changes again or PostNetworkSpawn runs.
        MeshRenderer[] meshRenderers = this.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            meshRenderer.enabled = !invisible.Value;
        }
    }

    protected void OnCollisionEnter(Collision collision)
    {
    }

    protected void OnTriggerEnter(Collider other)
    {
    }
}
