/*
 * Records one tile's map edits. Changes to existing OSM objects live in EditedObjects keyed by
 * OsmId, and objects created in the editor, which have OsmId 0, live in NewObjects matched by ID.
 * Add stores or replaces an object, but an invalid one (a way with no geometry and no tags)
 * deletes its entry instead. Records are saved as JSON carrying type names, and Load moves any
 * entries from the obsolete AddedObjects into NewObjects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Utils.Extensions;
using MessagePack;
using Newtonsoft.Json;
using UnityEngine;

namespace MapOperator.Runtime.MapEditor
{
    [Serializable]
    [MessagePackObject(true)]
    public class EditedTileData
    {
        public GoogleGeoTileCoordinate GoogleGeoTileCoordinate;

        [Obsolete("Use NewObjects")]
        public Dictionary<long, OsmObject> AddedObjects = new Dictionary<long, OsmObject>();

        public Dictionary<long, OsmObject> EditedObjects = new Dictionary<long, OsmObject>();
        public List<OsmObject> NewObjects = new List<OsmObject>();

        //SERIALIZING:
        private EditedTileData()
        {
        }

        public EditedTileData(GoogleGeoTileCoordinate googleGeoTileCoordinate)
        {
            GoogleGeoTileCoordinate = googleGeoTileCoordinate;
        }

        public bool TryGetObject(long osmId, long id, out OsmObject osmObject)
        {
            // A non-zero osmId selects the edited lookup and id is ignored; otherwise the new
            // objects are searched by id.
            if (osmId != 0)
                return TryGetEditedObject(osmId, out osmObject);

            return TryGetAddedObject(id, out osmObject);
        }

        private bool TryGetAddedObject(long id, out OsmObject osmObject)
        {
            osmObject = NewObjects.FirstOrDefault(o => o.ID == id);
            return osmObject != null;
        }

        private bool TryGetEditedObject(long osmId, out OsmObject osmObject)
        {
            osmObject = null;

            if (!EditedObjects.ContainsKey(osmId))
                return false;

            osmObject = EditedObjects[osmId];
            return true;
        }

        public void Add(OsmObject osmObject)
        {
            if (osmObject.OsmId == 0)
                AddNewObject(osmObject);
            else
                AddEditedObject(osmObject);
        }

        private void AddNewObject(OsmObject osmObject)
        {
            // When the object is invalid, every new object with its ID is removed instead of
            // storing it.
            if (IsValid(osmObject))
            {
                // An existing entry with the same ID is replaced in place, which keeps list order;
                // otherwise the object is appended.
                for (var i = 0; i < NewObjects.Count; i++)
                {
                    if (NewObjects[i].ID != osmObject.ID)
                        continue;

                    NewObjects[i] = osmObject;
                    return;
                }

                NewObjects.Add(osmObject);
            }
            else
                NewObjects.RemoveAll(o => o.ID == osmObject.ID);
        }

        private void AddEditedObject(OsmObject osmObject)
        {
            // An invalid edit removes any stored edit for that OsmId instead of storing it.
            if (!IsValid(osmObject))
            {
                EditedObjects.Remove(osmObject.OsmId);
                return;
            }

            EditedObjects.AddOrReplace(osmObject.OsmId, osmObject);
        }

        public bool Remove(OsmObject osmObject)
        {
            // Returns whether an entry was removed; new objects are matched by ID, edited ones by
            // OsmId.
            if (osmObject.OsmId == 0)
            {
                var osmData = NewObjects.FirstOrDefault(o => o.ID == osmObject.ID);

                if (osmData != null)
                {
                    NewObjects.Remove(osmData);
                    Debug.Log($"Removed {osmObject.ID} from {GoogleGeoTileCoordinate}");
                    return true;
                }
                
                Debug.Log($"No object {osmObject.ID} in {GoogleGeoTileCoordinate}");
                return false;
            }

            return EditedObjects.Remove(osmObject.OsmId);
        }

        private static bool IsValid(OsmObject osmObject)
        {
            // Only an OsmWay with null Geometry and zero tags is invalid; every other object, of
            // any type, counts as valid.
            return !(osmObject is OsmWay localWay && localWay.Geometry == null && localWay.Tags.Count == 0);
        }

        public void Save(string path)
        {
            // Type names are written for each object so OsmObject subclasses come back as their
            // own types; the binder from GetJsonSettings handles the names in both directions.
            var data = JsonConvert.SerializeObject(this, GetJsonSettings());
            File.WriteAllText(path, data);
        }

        public static EditedTileData Load(string path)
        {
            // A missing or empty file yields null, which LoadData treats as no record.
            if (!File.Exists(path))
                return null;

            var data = File.ReadAllText(path);
            if (data.Length == 0)
                return null;

            var editedTileData = JsonConvert.DeserializeObject<EditedTileData>(data, GetJsonSettings());
            
            //All addedObjects was replaced by newObjects, this dictionary just for possibility to edit old data
            if (editedTileData?.AddedObjects != null && editedTileData.AddedObjects.Count > 0)
            {
                foreach (var osmObject in editedTileData.AddedObjects.Values)
                {
                    editedTileData.NewObjects.Add(osmObject);
                }
                
                editedTileData.AddedObjects.Clear();
            }
            
            return editedTileData;
        }

        private static JsonSerializerSettings GetJsonSettings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new OsmObjectsSerializationBinder()
            };
        }

        public bool ContainsData()
        {
            // AddedObjects is not counted here, because Load empties it.
            return NewObjects.Count > 0 || EditedObjects.Count > 0;
        }
    }
}
