/*
 * Stores and loads a world's objects, per-object properties and world properties in a SQLite file
 * through Mono.Data.Sqlite. Initialize must be given an existing file path before any other call,
 * and each database method opens its own connection to that file. Reads stream rows into
 * caller-supplied delegates, one call per row: all object rows first, then the property rows.
 * Writes flatten a WorldObject's fields and local transform into named parameters and run one of
 * three SQL texts held in queries, while property writes build a multi-row upsert.
 * SanitizePersistentState creates missing tables, seeds a default world property and fills blank
 * creator and owner fields.
 */
using UnityEngine;
using System.Data;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;

public class PersistenceService : MonoBehaviour
{
    // Object Queries
    protected enum ObjectQueryType
    {
        /// <summary>
        /// Each member keys one SQL text in queries, filled in the constructor; ExecuteObjectQuery
        /// looks the text up by this value, so a new member needs a matching entry there or the
        /// dictionary lookup throws KeyNotFoundException.
        /// </summary>
        Create,
        Update,
        Delete
    }
    
    // Delegates
    public delegate void ObjectResultHandler(
        string uuid,
        string name,
        string creator,
        string owner,
        string text,
        string mimeType,
        string modelURL,
        string textureURL,
        Vector3 position,
        Quaternion rotation,
        Vector3 scale,
        Color color,
        string audiosourceURL,
        string audiosourceAssetCollectionURL,
        string audiosourceAssetID);

    /// <summary>
    /// Called once per object_property row; uuid carries that row's object_id, so a caller can
    /// match it against the uuid it received earlier through ObjectResultHandler.
    /// </summary>
    public delegate void ObjectPropertyResultHandler(
        string uuid,
        string name,
        string value);

    /// <summary>
    /// Called once per world_property row with the name and its value as stored text.
    /// </summary>
    public delegate void WorldPropertyResultHandler(
        string name,
        string value);
    
    /// <summary>
    /// Maps each ObjectQueryType to its parameterised SQL; set in the constructor and read by
    /// ExecuteObjectQuery.
    /// </summary>
    protected Dictionary<ObjectQueryType, string> queries;
    
    /// <summary>
    /// False until Initialize succeeds; every method that touches the database checks it before
    /// opening a connection and throws otherwise.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Each connection string is built as "URI=file:" followed by this path.
    /// </summary>
    private string dbpath;

    public bool Initialized()
    {
        return this.initialized;
    }

    /// <summary>
    /// A missing file throws before either field is set, so the service stays uninitialized. No
    /// tables are created here; SanitizePersistentState does that.
    /// </summary>
    public void Initialize(string dbpath)
    {
        if (!System.IO.File.Exists(dbpath))
            throw new System.Exception("Invalid dbpath");

        this.dbpath = dbpath;
        this.initialized = true;
    }

    public void Start()
    {
    }

    /// <summary>
    /// Streams the whole object table and then the whole object_property table to the two handlers,
    /// synchronously on the calling thread. Property rows arrive only after every object row, so a
    /// property handler can count on any object with that uuid having been delivered already.
    /// </summary>
    public void FetchAllObjects(
        ObjectResultHandler objectResultHandler,
        ObjectPropertyResultHandler objectPropertyResultHandler)
    {
        
        if (!this.initialized)
            throw new System.Exception("Not initialized");
        
        Debug.Log("################ FetchAllObjects BEGIN");

        SqliteDataReader reader = null;

        using SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        
        SqliteCommand command = connection.CreateCommand();

        command.CommandType = CommandType.Text;

        command.CommandText = "SELECT * FROM object;";
        
        reader = command.ExecuteReader();
        
        while (reader.Read())
        {
            // uuid, name and mimetype are read with GetString and no null check, while creator,
            // owner and text go through GetValue().ToString(), which turns a database NULL
            // (DBNull) into an empty string.
            string uuid = reader.GetString(reader.GetOrdinal("uuid"));
            string name = reader.GetString(reader.GetOrdinal("name"));
            string creator = reader.GetValue(reader.GetOrdinal("creator")).ToString();
            string owner = reader.GetValue(reader.GetOrdinal("owner")).ToString();
            string text = reader.GetValue(reader.GetOrdinal("text")).ToString();
            string mimeType = reader.GetString(reader.GetOrdinal("mimetype"));
            // A NULL texture_url is turned into an empty string, so handlers receive "" rather
            // than null for a missing texture.
            string texture_url = reader.IsDBNull(reader.GetOrdinal("texture_url")) ? "" : reader.GetString(reader.GetOrdinal("texture_url"));
            string model_url = reader.GetValue(reader.GetOrdinal("model_url")).ToString();            
            Vector3 position = new Vector3(
                reader.GetFloat(reader.GetOrdinal("translation_x")),
                reader.GetFloat(reader.GetOrdinal("translation_y")),
                reader.GetFloat(reader.GetOrdinal("translation_z")));            
            // The four stored components are used as they are; the quaternion is not normalised.
            Quaternion rotation = new Quaternion(
                reader.GetFloat(reader.GetOrdinal("rotation_x")),
                reader.GetFloat(reader.GetOrdinal("rotation_y")),
                reader.GetFloat(reader.GetOrdinal("rotation_z")),
                reader.GetFloat(reader.GetOrdinal("rotation_w")));            
            // Scale is read as text and parsed with the invariant culture, so a stored "1.5"
            // yields 1.5 even where the current culture uses a comma as the decimal separator.
            Vector3 scale = new Vector3(
                float.Parse(reader.GetString(reader.GetOrdinal("scale_x")), System.Globalization.CultureInfo.InvariantCulture),
                float.Parse(reader.GetString(reader.GetOrdinal("scale_y")), System.Globalization.CultureInfo.InvariantCulture),
                float.Parse(reader.GetString(reader.GetOrdinal("scale_z")), System.Globalization.CultureInfo.InvariantCulture));            
            // The three-argument Color constructor sets alpha to 1; no alpha column is read or
            // written.
            Color color = new Color(
                reader.GetFloat(reader.GetOrdinal("color_r")),
                reader.GetFloat(reader.GetOrdinal("color_g")),
                reader.GetFloat(reader.GetOrdinal("color_b")));
            // The audio fields follow the same NULL-to-empty rule as texture_url.
            string audiosourceURL = reader.IsDBNull(reader.GetOrdinal("audio_url")) ? "" : reader.GetString(reader.GetOrdinal("audio_url"));
            string audiosourceAssetCollectionURL = reader.IsDBNull(reader.GetOrdinal("audio_asset_collection_url")) ? "" : reader.GetString(reader.GetOrdinal("audio_asset_collection_url"));
            string audiosourceAssetID = reader.IsDBNull(reader.GetOrdinal("audio_asset_id")) ? "" : reader.GetString(reader.GetOrdinal("audio_asset_id"));

            // Arguments follow the ObjectResultHandler order, where modelURL comes before
            // textureURL; swapping these two locals here would silently exchange them for the
            // caller.
            objectResultHandler.Invoke(
                uuid,
                name,
                creator,
                owner,
                text,
                mimeType,
                model_url,
                texture_url,
                position,
                rotation,
                scale,
                color,
                audiosourceURL,
                audiosourceAssetCollectionURL,
                audiosourceAssetID);
        }
        
        // The first reader is ended before the same command object is reused with the property
        // query text.
        reader.Close();
        
        // Fetch per object meta data
        command.CommandText = "SELECT * FROM object_property;";
        
        reader = command.ExecuteReader();

        while (reader.Read())
        {
            // object_id links each property to an object row's uuid. The value comes back as plain
            // text whatever it represents, for example "1" for a true flag written by
            // SetObjectData.
            string uuid = reader.GetString(reader.GetOrdinal("object_id"));
            string name = reader.GetString(reader.GetOrdinal("name"));
            string value = reader.GetString(reader.GetOrdinal("value"));

            objectPropertyResultHandler.Invoke(
                uuid,
                name,
                value);
        }
        
        reader.Close();

        Debug.Log("################ FetchAllObjects END");
        
    }

    /// <summary>
    /// Follows the FetchAllObjects pattern for the world_property table: one handler call per row,
    /// with names and values as stored text, such as sunlight_intensity with "1".
    /// </summary>
    public void FetchAllWorldData(
        WorldPropertyResultHandler worldPropertyResultHandler)
    {
        
        if (!this.initialized)
            throw new System.Exception("Not initialized");
        
        Debug.Log("################ FetchAllWorldData BEGIN");

        SqliteDataReader reader = null;

        using SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        
        SqliteCommand command = connection.CreateCommand();

        command.CommandType = CommandType.Text;

        command.CommandText = "SELECT * FROM world_property;";
        
        reader = command.ExecuteReader();
        
        while (reader.Read())
        {
            string name = reader.GetString(reader.GetOrdinal("name"));
            string value = reader.GetString(reader.GetOrdinal("value"));

            worldPropertyResultHandler.Invoke(
                name,
                value);
        }
        
        reader.Close();

        Debug.Log("################ FetchAllWorldData END");
        
    }

    /// <summary>
    /// Inserts a new object row. uuid is the primary key in the table SanitizePersistentState
    /// creates, so a repeated uuid fails, and ExecuteObjectQuery logs and rethrows that error.
    /// </summary>
    public void CreateObject(WorldObject worldObject)
    {
        ExecuteObjectQuery(ObjectQueryType.Create, worldObject);
    }

    /// <summary>
    /// Overwrites every column of the row whose uuid matches; a uuid with no row changes nothing,
    /// and the logged result count is 0.
    /// </summary>
    public void UpdateObject(WorldObject worldObject)
    {
        ExecuteObjectQuery(ObjectQueryType.Update, worldObject);
    }

    public void DeleteObject(WorldObject worldObject)
    {
        // Remove all associated object meta data first
        ExecuteObjectDataBatchUnsetQuery(worldObject.objectUUID.Value.ToString());

        // The property delete and this row delete each open their own connection, so they are
        // committed as two separate writes.
        ExecuteObjectQuery(ObjectQueryType.Delete, worldObject);
    }
    
    /// <summary>
    /// Upserts only the volume property and leaves the object's other property rows as they are.
    /// </summary>
    public void SetObjectVolume(WorldObject o)
    {
        ExecuteObjectDataBatchSetQuery(o.objectUUID.Value.ToString(), new Dictionary<string, string> { { "volume", o.volume.Value.ToString() } });
    }

    /// <summary>
    /// Writes the object's full property set in a single multi-row upsert; names already stored are
    /// overwritten, and stored names missing from this dictionary are left untouched.
    /// </summary>
    public void SetObjectData(WorldObject o)
    {
        string object_id = o.objectUUID.Value.ToString();

        Dictionary<string, string> data = new Dictionary<string, string>();

        // Booleans are stored as "1" or "0" and numeric values as their ToString() text; each key
        // is added once, since Add throws on a duplicate key.
        data.Add("locked", o.locked.Value ? "1" : "0");
        data.Add("invisible", o.invisible.Value ? "1" : "0");

        data.Add("volume", o.volume.Value.ToString());
        data.Add("loop_playback", o.loopPlayback.Value ? "1" : "0");
        data.Add("audio_autoplay", o.audioAutoplay.Value ? "1" : "0");
        data.Add("min_distance", o.audioMinDistance.Value.ToString());
        data.Add("max_distance", o.audioMaxDistance.Value.ToString());

        data.Add("collidable", o.collidable.Value ? "1" : "0");
        data.Add("content_on_interaction", o.contentOnInteraction.Value ? "1" : "0");
        data.Add("content_on_proximity", o.contentOnProximity.Value ? "1" : "0");
        data.Add("content_on_proximity_distance", o.contentOnProximityDistance.Value.ToString());
        data.Add("audio_on_interaction", o.audioOnInteraction.Value ? "1" : "0");
        data.Add("audio_on_proximity", o.audioOnProximity.Value ? "1" : "0");
        data.Add("audio_on_proximity_distance", o.audioOnProximityDistance.Value.ToString());

        ExecuteObjectDataBatchSetQuery(object_id, data);
    }

    /// <summary>
    /// Only sunlight_intensity is written; any other world_property rows keep their values.
    /// </summary>
    public void SetWorldData(float sunlightIntensity)
    {

        Dictionary<string, string> data= new Dictionary<string, string>();

        data.Add("sunlight_intensity", sunlightIntensity.ToString());

        ExecuteWorldDataBatchSetQuery(data);
    }
    
    /// <summary>
    /// Flattens a WorldObject into the object table's column values. Position, rotation and scale
    /// are the transform's local values, so they are relative to the object's parent. owner is
    /// always set to creator here, so Create and Update overwrite any different owner already
    /// stored.
    /// </summary>
    protected void ExecuteObjectQuery(ObjectQueryType queryType, WorldObject worldObject)
    {
        string uuid = worldObject.objectUUID.Value.ToString();
        string name = worldObject.objectName.Value.ToString();
        string creator = worldObject.creator.Value.ToString();
        string owner = creator;
        string text = worldObject.objectText.Value.ToString();
        Vector3 translation = worldObject.gameObject.transform.localPosition;
        Quaternion rotation = worldObject.gameObject.transform.localRotation;
        Vector3 scale = worldObject.gameObject.transform.localScale;
		
        string mimeType;
        string model_url;
        string texture_url;
        Color color;
        string texture_asset_collection_uri;
        string texture_asset_id;
        string audio_url = worldObject.audiosourceURL.Value.ToString();
        string audio_asset_collection_url = worldObject.audiosourceAssetCollectionURL.Value.ToString();
        string audio_asset_id = worldObject.audiosourceAssetID.Value.ToString();
        
        // A prim supplies the mime type for its prim type, plus its texture, colour and texture
        // asset fields, and leaves model_url null. A model supplies its URL, white colour and null
        // texture fields. Any other subclass throws InvalidOperationException before the database
        // is touched.
        if (worldObject is PrimObject primObject)
        {
            mimeType = ObjectTypes.GetMimeTypeForPrimType(primObject.primType.Value);
            model_url = null;
            texture_url = primObject.primTextureURL.Value.ToString();
            color = primObject.primColor.Value;
            texture_asset_collection_uri = primObject.textureAssetCollectionURL.Value.ToString();
            texture_asset_id = primObject.textureAssetID.Value.ToString();
        }
        else if (worldObject is ModelObject modelObject)
        {
            mimeType = ObjectTypes.GetMimeTypeForModel();
            model_url = modelObject.modelURL.Value.ToString();
            texture_url = null;
            color = Color.white;
            texture_asset_collection_uri = null;
            texture_asset_id = null;
        }
        else
        {
            throw new System.InvalidOperationException();
        }
		
        ExecuteObjectQuery(
            queryType,
            uuid,
            name,
            creator,
            owner,
            text,
            mimeType,
            model_url,
            texture_url,
            translation,
            rotation,
            scale,
            color,
            texture_asset_collection_uri,
            texture_asset_id,
			audio_url,
			audio_asset_collection_url,
			audio_asset_id);
    }

    protected void ExecuteObjectQuery(
        ObjectQueryType queryType,
        string uuid, 
        string name,
        string creator,
        string owner,
        string text, 
        string mimeType,
        string model_url, 
        string texture_url,
        Vector3 translation,
        Quaternion rotation,
        Vector3 scale,
        Color color,
        string texture_asset_collection_uri,
        string texture_asset_id,
		string audio_url,
		string audio_asset_collection_url,
		string audio_asset_id)
    {
        
        if (!this.initialized)
            throw new System.Exception("Not initialized");
        
        Debug.Log("################ ObjectQuery BEGIN");
        
        using SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        
        SqliteCommand command = connection.CreateCommand();

        command.CommandType = CommandType.Text;

        command.CommandText = this.queries[queryType];

        Debug.Log(uuid);
        
        command.Parameters.AddWithValue("uuid", uuid);
        command.Parameters.AddWithValue("name", name);
        command.Parameters.AddWithValue("creator", creator);
        command.Parameters.AddWithValue("owner", owner);
        command.Parameters.AddWithValue("text", text);
        command.Parameters.AddWithValue("mimetype", mimeType);
        command.Parameters.AddWithValue("model_url", model_url);
        command.Parameters.AddWithValue("texture_url", texture_url);
        command.Parameters.AddWithValue("translation_x", translation.x);
        command.Parameters.AddWithValue("translation_y", translation.y);
        command.Parameters.AddWithValue("translation_z", translation.z);
        command.Parameters.AddWithValue("rotation_x", rotation.x);
        command.Parameters.AddWithValue("rotation_y", rotation.y);
        command.Parameters.AddWithValue("rotation_z", rotation.z);
        command.Parameters.AddWithValue("rotation_w", rotation.w);
        command.Parameters.AddWithValue("scale_x", scale.x);
        command.Parameters.AddWithValue("scale_y", scale.y);
        command.Parameters.AddWithValue("scale_z", scale.z);
        command.Parameters.AddWithValue("color_r", color.r);
        command.Parameters.AddWithValue("color_g", color.g);
        command.Parameters.AddWithValue("color_b", color.b);
        command.Parameters.AddWithValue("texture_asset_collection_url", texture_asset_collection_uri);
        command.Parameters.AddWithValue("texture_asset_id", texture_asset_id);
        command.Parameters.AddWithValue("audio_url", audio_url);
        command.Parameters.AddWithValue("audio_asset_collection_url", audio_asset_collection_url);
        command.Parameters.AddWithValue("audio_asset_id", audio_asset_id);        
        
        // Failures are logged with their stack trace and rethrown, so callers see the original
        // exception; the using declaration still disposes the connection on that path.
        try
        {
            int result = command.ExecuteNonQuery();        
            Debug.Log(String.Format("################ Result: {0}", result));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            throw;
        }
        
        connection.Close();
        
        Debug.Log("################ ObjectQuery END");

    }

    protected void ExecuteObjectDataBatchSetQuery(
        string object_id,
        IDictionary<string, string> objectData)
    {
        
        if (!this.initialized)
            throw new System.Exception("Not initialized");

        // An empty dictionary would leave VALUES with no tuples, so it is rejected up front along
        // with null.
        if (objectData == null || objectData.Count == 0)
            throw new System.ArgumentException();
        
        Debug.Log("################ ObjectDataBatchSetQuery BEGIN");
        
        using SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        
        SqliteCommand command = connection.CreateCommand();
        
        command.CommandType = CommandType.Text;
        
        command.CommandText = "INSERT INTO object_property (object_id, name, value) VALUES ";

        command.Parameters.AddWithValue("object_id", object_id);

        // i gives each tuple its own @nameN and @valueN parameters and also decides when a
        // separating comma is needed.
        int i = 0;

        foreach (KeyValuePair<string, string> e in objectData)
        {
            if (i != 0)
            {
                command.CommandText += ", ";
            }

            command.CommandText += "(@object_id, @name" + i + ", @value" + i + ")";
            command.Parameters.AddWithValue("name" + i, e.Key);
            command.Parameters.AddWithValue("value" + i, e.Value);

            i++;
        }

        // excluded.value is the value from the tuple that conflicted, so a repeated (object_id,
        // name) pair gets its value replaced instead of failing the whole statement.
        command.CommandText += "ON CONFLICT(object_id, name) DO UPDATE SET value=excluded.value";
        
        Debug.Log(command.CommandText);
        
        try
        {
            int result = command.ExecuteNonQuery();        
            Debug.Log(String.Format("################ Result: {0}", result));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            throw;
        }
        
        connection.Close();
        
        Debug.Log("################ ObjectDataBatchSetQuery END");

    }

    /// <summary>
    /// Deletes every property row for one object id; an id with no rows affects 0 rows and does not
    /// throw.
    /// </summary>
    protected void ExecuteObjectDataBatchUnsetQuery(
        string object_id)
    {

        if (!this.initialized)
            throw new System.Exception("Not initialized");
        
        Debug.Log("################ ObjectDataBatchUnsetQuery BEGIN");
        
        using SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        
        SqliteCommand command = connection.CreateCommand();
        
        command.CommandType = CommandType.Text;
        
        command.CommandText = "DELETE FROM object_property where object_id=@object_id";
        
        command.Parameters.AddWithValue("object_id", object_id);

        Debug.Log(command.CommandText);
        
        try
        {
            int result = command.ExecuteNonQuery();        
            Debug.Log(String.Format("################ Result: {0}", result));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            throw;
        }
        
        connection.Close();
        
        Debug.Log("################ ObjectDataBatchUnsetQuery END");

    }

    protected void ExecuteWorldDataBatchSetQuery(
        IDictionary<string, string> worldData)
    {
        
        if (!this.initialized)
            throw new System.Exception("Not initialized");

        if (worldData == null || worldData.Count == 0)
            throw new System.ArgumentException();

        Debug.Log("################ WorldDataBatchSetQuery BEGIN");
        
        using SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        
        SqliteCommand command = connection.CreateCommand();
        
        command.CommandType = CommandType.Text;
        
        command.CommandText = "INSERT INTO world_property (name, value) VALUES ";

        int i = 0;

        foreach (KeyValuePair<string, string> e in worldData)
        {
            if (i != 0)
            {
                command.CommandText += ", ";
            }

            command.CommandText += "(@name" + i + ", @value" + i + ")";
            command.Parameters.AddWithValue("name" + i, e.Key);
            command.Parameters.AddWithValue("value" + i, e.Value);

            i++;
        }

        command.CommandText += "ON CONFLICT(name) DO UPDATE SET value=excluded.value";

        Debug.Log(command.CommandText);
        
        try
        {
            int result = command.ExecuteNonQuery();        
            Debug.Log(String.Format("################ Result: {0}", result));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            throw;
        }
        
        connection.Close();
        
        Debug.Log("################ WorldDataBatchSetQuery END");

    }

    // Transitional leftovers from pre-persistence functionality
    public void SanitizePersistentState()
    {
        // Creates the three tables, so on a new file it has to run after Initialize and before the
        // other queries. Its statements run in order on one connection: create the tables, seed
        // sunlight_intensity, then fill blank creator and owner fields.
        if (!this.initialized)
            throw new System.Exception("Not initialized");

        Debug.Log("################ SanitizePersistentState BEGIN");

        // Blank creators and owners are both filled with the current world's owner, as returned by
        // GetOwner.
        string creator = ClientServices.Get().Worlds().world.GetOwner();
        string owner = creator;

        Debug.Log("################ " + creator + " " + owner);

        SqliteConnection connection = new SqliteConnection("URI=file:" + this.dbpath);
        
        connection.Open();
        SqliteCommand command;
        
        // Add missing tables

        command = connection.CreateCommand();
        // Both statements use IF NOT EXISTS, so an existing table keeps its layout and rows. The
        // UNIQUE (object_id, name) pair is the target the batch upsert's ON CONFLICT clause
        // depends on.
        command.CommandText = "CREATE TABLE IF NOT EXISTS object (uuid TEXT PRIMARY KEY, name TEXT, creator TEXT, owner TEXT, text TEXT, " +
            "mimetype TEXT, model_url TEXT, texture_url TEXT, translation_x REAL, translation_y REAL, translation_z REAL, " +
            "rotation_x REAL, rotation_y REAL, rotation_z REAL, rotation_w REAL, scale_x REAL, scale_y REAL, scale_z REAL, " +
            "color_r REAL, color_g REAL, color_b REAL, texture_asset_collection_url TEXT, texture_asset_id TEXT, " +
            "audio_url TEXT, audio_asset_collection_url TEXT, audio_asset_id TEXT); " +
            "CREATE TABLE IF NOT EXISTS object_property (object_id TEXT, name TEXT, value TEXT, UNIQUE (object_id, name))";
        command.ExecuteNonQuery();

        command = connection.CreateCommand();
        command.CommandType = CommandType.Text;
        command.CommandText = "CREATE TABLE IF NOT EXISTS world_property (name TEXT PRIMARY KEY, value TEXT)";
        
        int result = command.ExecuteNonQuery();        
        Debug.Log(String.Format("################ Result: {0}", result));

        // Add new world properties

        command = connection.CreateCommand();
        command.CommandType = CommandType.Text;
        // This INSERT has no conflict clause. When sunlight_intensity is already present, the
        // primary key rejects it, and the catch below treats that as the expected outcome, so the
        // stored value stays unchanged.
        command.CommandText = "INSERT INTO world_property (name, value) VALUES ('sunlight_intensity', '1')";
        
        try
        {
            result = command.ExecuteNonQuery();        
            Debug.Log(String.Format("################ Result: {0}", result));
        }
        catch (Exception e)
        {
            // Properties already exist
            Debug.Log(String.Format("################ Exception: {0}", e));
        }
        
        // Fill in gaps

        command = connection.CreateCommand();
        command.CommandType = CommandType.Text;
        // Matches both empty strings and NULL, so rows in either state get the world owner as
        // creator.
        command.CommandText = "UPDATE object SET creator=@creator WHERE creator='' OR creator IS NULL";
        
        command.Parameters.AddWithValue("creator", creator);
        
        result = command.ExecuteNonQuery();        
        Debug.Log(String.Format("################ Result: {0}", result));

        command = connection.CreateCommand();
        command.CommandType = CommandType.Text;
        // Uses the same rule for owner; both updates write the same value because owner is copied
        // from creator above.
        command.CommandText = "UPDATE object SET owner=@owner WHERE owner='' OR owner IS NULL";
        
        command.Parameters.AddWithValue("owner", owner);

        result = command.ExecuteNonQuery();
        Debug.Log(String.Format("################ Result: {0}", result));

        connection.Close();
        
        Debug.Log("################ SanitizePersistentState END");
    }

    /// <summary>
    /// Runs when the component is constructed. It builds the three SQL texts and leaves the service
    /// uninitialized until Initialize is called.
    /// </summary>
    public PersistenceService()
    {
        Dictionary<ObjectQueryType, string> q = new Dictionary<ObjectQueryType, string>();
        
        q.Add(ObjectQueryType.Create, @"INSERT INTO object (
                    uuid,
                    name,
                    creator,
                    owner,
                    text,
                    mimetype,
                    model_url,
                    texture_url,
                    translation_x,
                    translation_y,
                    translation_z,
                    rotation_x,
                    rotation_y,
                    rotation_z,
                    rotation_w,
                    scale_x,
                    scale_y,
                    scale_z,
                    color_r,
                    color_g,
                    color_b,
                    texture_asset_collection_url,
                    texture_asset_id,
                    audio_url,
                    audio_asset_collection_url,
                    audio_asset_id) VALUES (
                    @uuid,
                    @name,
                    @creator,
                    @owner,
                    @text,
                    @mimetype,
                    @model_url,
                    @texture_url,
                    @translation_x,
                    @translation_y,
                    @translation_z,
                    @rotation_x,
                    @rotation_y,
                    @rotation_z,
                    @rotation_w,
                    @scale_x,
                    @scale_y,
                    @scale_z,
                    @color_r,
                    @color_g,
                    @color_b,
                    @texture_asset_collection_url,
                    @texture_asset_id,
                    @audio_url,
                    @audio_asset_collection_url,
                    @audio_asset_id);");
        
        // Every column except uuid is overwritten; uuid only selects the row.
        q.Add(ObjectQueryType.Update, @"UPDATE object SET 
                name = @name,
                creator = @creator,
                owner = @owner,
                text = @text,
                mimetype = @mimetype,
                model_url = @model_url,
                texture_url = @texture_url,
                translation_x = @translation_x,
                translation_y = @translation_y,
                translation_z = @translation_z,
                rotation_x = @rotation_x,
                rotation_y = @rotation_y,
                rotation_z = @rotation_z,
                rotation_w = @rotation_w,
                scale_x = @scale_x,
                scale_y = @scale_y,
                scale_z = @scale_z,
                color_r = @color_r,
                color_g = @color_g,
                color_b = @color_b,
                texture_asset_collection_url = @texture_asset_collection_url,
                texture_asset_id = @texture_asset_id,
                audio_url = @audio_url,
                audio_asset_collection_url = @audio_asset_collection_url,
                audio_asset_id = @audio_asset_id WHERE 
                uuid=@uuid;");

        // Removes only the object row; DeleteObject clears the object's property rows before this
        // runs.
        q.Add(ObjectQueryType.Delete, @"DELETE FROM object WHERE 
                uuid=@uuid;");

        this.queries = q;

        this.initialized = false;
    }

}
