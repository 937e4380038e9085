/*
 * Defines the data shapes of map tiles serialized with MessagePack (buildings, relations, areas,
 * ways, roads, points, climate, elevation) and plain serializable records for city lookups and
 * per-tile statistics. A DataTile holds arrays of way-based objects. Their OsmPolygon geometry
 * nests OsmGeometry point rings: one outline plus optional holes. Identity differs by type:
 * relations compare by OsmId and objects by ID, while geometries and polygons compare point by
 * point and clone deeply. Members marked IgnoreMember are never part of the payload, so they hold
 * their defaults after decoding until code assigns them.
 */
using System;
using System.Collections.Generic;
using Clipper2Lib;
using JetBrains.Annotations;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Utils.Extensions;
using MessagePack;

namespace MapOperator.Runtime.Data
{
    namespace Dto
    {
        /// <summary>
        /// Every serialized member has a string Key, so MessagePack writes the tile as a map keyed
        /// by these names; renaming a key stops existing payloads from filling that field.
        /// </summary>
        [MessagePackObject]
        public class DataTile
        {
            /// <summary>
            /// Not read from or written to the payload, so after deserialization it holds its
            /// default coordinate until assigned.
            /// </summary>
            [IgnoreMember] public GoogleGeoTileCoordinate Coordinate;
            
            #region Osm

            [Key("buildings")] public OsmBuilding[] Buildings;
            [Key("buildingRelations")] public OsmRelation[] BuildingRelations;
            [Key("areas")] public OsmArea[] Areas;
            [Key("ways")] public OsmWay[] Ways;
            [Key("roads")] public OsmRoad[] Roads;
            [Key("points")] public OsmPoint[] Points;
            [Key("climate")] public CityClimate Climate;

            #endregion
            
            [Key("isValid")] public bool IsValid;
            [Key("version")] public string Version;
        }

        /// <summary>
        /// Identity is the OsmId alone: two relations with different tags or members but the same
        /// OsmId are equal and hash alike, so a HashSet or dictionary keeps only the first of them.
        /// </summary>
        [MessagePackObject]
        [UsedImplicitly]
        public class OsmRelation : IEquatable<OsmRelation>
        {
            [Key("osmId")] public long OsmId;
            [Key("tags")] public Dictionary<string, string> Tags;
            /// <summary>
            /// Members refer to other elements only by OsmId and role; nothing in this type
            /// resolves them to objects.
            /// </summary>
            [Key("members")] public OsmRelationMember[] Members;
            
            /// <summary>
            /// Excluded from serialization, so it is 0 after decoding until assigned.
            /// </summary>
            [IgnoreMember] public long OutlineOsmId;

            public bool Equals(OsmRelation other)
            {
                if (other == null) return false;
                if (ReferenceEquals(this, other)) return true;
                return OsmId == other.OsmId;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                // The exact runtime type must match, so an instance of a derived type never equals
                // a plain OsmRelation even when the OsmId is the same.
                return obj.GetType() == GetType() && Equals((OsmRelation) obj);
            }

            public override int GetHashCode()
            {
                return OsmId.GetHashCode();
            }
        }
        
        [MessagePackObject]
        [UsedImplicitly]
        public class OsmRelationMember
        {
            [Key("osmId")] public long OsmId;
            [Key("role")] public string Role;
        }

        /// <summary>
        /// An ordered array of points; equality, hashing and cloning all work on that point
        /// sequence rather than on the reference.
        /// </summary>
        [Serializable]
        [MessagePackObject]
        public class OsmGeometry : IEquatable<OsmGeometry>, ICloneable
        {
            [Key("points")] public GeoMetersCoordinates[] Points;

            #region Equality members

            /// <summary>
            /// Null checks run before Equals, so comparing with null never calls a method on a null
            /// reference; two nulls are equal, and one null is not.
            /// </summary>
            public static bool operator ==(OsmGeometry p1, OsmGeometry p2)
            {
                if (p1 is null && p2 is null)
                    return true;
                if (p1 is null)
                    return false;
                if (p2 is null)
                    return false;
                return p1.Equals(p2);
            }
            public static bool operator !=(OsmGeometry p1, OsmGeometry p2) => !(p1 == p2);
            public bool Equals(OsmGeometry other)
            {
                if (other is null) return false;
                if (ReferenceEquals(this, other)) return true;
                // Points are compared by index, so the same ring starting at another vertex is
                // unequal: [A,B,C] against [B,C,A] fails at i = 0.
                if (Points.Length != other.Points.Length) return false;
                
                for (var i = 0; i < Points.Length; i++)
                {
                    if (!Points[i].Equals(other.Points[i])) return false;
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((OsmGeometry) obj);
            }

            /// <summary>
            /// Hashes the points, as Equals compares them.
            /// </summary>
            public override int GetHashCode()
            {
                // Null Points hash to 0; otherwise points are added in array order, which matches
                // the ordered comparison in Equals, so equal geometries hash alike.
                if (Points == null) return 0;
                var hash = new System.HashCode();
                foreach (var point in Points) hash.Add(point);
                return hash.ToHashCode();
            }

            #endregion
            
            /// <summary>
            /// Deep copy: a new array filled with a Clone of each point, so editing the copy's
            /// points leaves this geometry untouched.
            /// </summary>
            public object Clone()
            {
                var numPoints = Points.SafeLength();
                var points = new GeoMetersCoordinates[numPoints];
                for (var i = 0; i < numPoints; i++)
                {
                    points[i] = (GeoMetersCoordinates)Points[i].Clone();
                }

                return new OsmGeometry {Points = points};
            }
        }
        
        /// <summary>
        /// One outer ring in Polygon and any number of inner rings in Holes.
        /// </summary>
        [Serializable]
        [MessagePackObject]
        public class OsmPolygon : IEquatable<OsmPolygon>, ICloneable
        {
            [Key("holes")] public OsmGeometry[] Holes;
            [Key("polygon")] public OsmGeometry Polygon;
            
            #region Equality members

            public static bool operator ==(OsmPolygon g1, OsmPolygon g2)
            {
                if (g1 is null && g2 is null)
                    return true;
                if (g1 is null)
                    return false;
                if (g2 is null)
                    return false;
                return g1.Equals(g2);
            }
            public static bool operator !=(OsmPolygon g1, OsmPolygon g2) => !(g1 == g2);
            public bool Equals(OsmPolygon other)
            {
                if (other is null) return false;
                if (ReferenceEquals(this, other)) return true;
                // A null Holes array never equals a non-null one, even an empty one; when both are
                // set, holes are matched by index through the null-aware OsmGeometry operator.
                if (Holes != null)
                {
                    if (other.Holes != null)
                    {
                        if (Holes.Length != other.Holes.Length) return false;
                        for (var i = 0; i < Holes.Length; i++)
                        {
                            if (Holes[i] != other.Holes[i]) return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (other.Holes != null) return false;
                }
                // Uses the OsmGeometry == operator, so two null outlines count as equal.
                return Polygon == other.Polygon;
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((OsmPolygon) obj);
            }

            public override int GetHashCode()
            {
                // Combines the contents' hashes, as Equals compares contents.
                var hash = new System.HashCode();
                // HashCode.Add accepts a null Polygon, and holes are added in the same order that
                // Equals compares them.
                hash.Add(Polygon);
                if (Holes != null)
                    foreach (var hole in Holes) hash.Add(hole);
                return hash.ToHashCode();
            }

            #endregion
            
            /// <summary>
            /// Each hole is cloned into a fresh array and the outline is cloned too, so the copy
            /// shares no geometry with this polygon.
            /// </summary>
            public object Clone()
            {
                var holes = new OsmGeometry[Holes.SafeLength()];
                for (var i = 0; i < Holes.SafeLength(); i++)
                {
                    holes[i] = (OsmGeometry)Holes[i].Clone();
                }

                return new OsmPolygon
                {
                    Holes = holes,
                    Polygon = (OsmGeometry) Polygon.Clone()
                };
            }
        }

        /// <summary>
        /// Base of every tile object. Identity is the ID field, not OsmId, so two objects with the
        /// same OsmId but different IDs are distinct.
        /// </summary>
        [Serializable]
        [MessagePackObject]
        public class OsmObject : IEquatable<OsmObject>
        {
            [Key("id")] public long ID;
            [Key("osmId")] public long OsmId;
            [Key("tags")] public Dictionary<string, string> Tags;
            
            #region Equality members

            public bool Equals(OsmObject other)
            {
                if (other is null) return false;
                if (ReferenceEquals(this, other)) return true;
                // This typed overload ignores runtime type: an OsmBuilding and an OsmRoad with the
                // same ID are equal here, yet unequal through Equals(object) and ==, which check
                // GetType first.
                return ID == other.ID;
            }

            public override bool Equals(object obj)
            {
                if (obj is null) return false;
                if (ReferenceEquals(this, obj)) return true;
                return obj.GetType() == GetType() && Equals((OsmObject) obj);
            }

            public override int GetHashCode()
            {
                return ID.GetHashCode();
            }
            
            public static bool operator ==(OsmObject left, OsmObject right)
            {
                // object.Equals(left, right) is true for two nulls and false for one null;
                // otherwise it calls the Equals(object) override, so == also requires matching
                // runtime types.
                return Equals(left, right);
            }

            public static bool operator !=(OsmObject left, OsmObject right)
            {
                return !Equals(left, right);
            }

            #endregion
        }

        [Serializable]
        [MessagePackObject]
        public class OsmPoint : OsmObject, ICloneable
        {
            [Key("point")] public GeoMetersCoordinates Point;
            
            /// <summary>
            /// Tags are copied into a new dictionary so the clone's tags can change independently;
            /// Point is assigned as is.
            /// </summary>
            public object Clone()
            {
                return new OsmPoint
                {
                    Point = Point,
                    ID = ID,
                    Tags = new Dictionary<string, string>(Tags),
                    OsmId = OsmId
                };
            }
        }

        [Serializable]
        [MessagePackObject]
        public class OsmWay : OsmObject
        {
            /// <summary>
            /// Each element carries its own outline and holes, so one way can hold several separate
            /// parts.
            /// </summary>
            [Key("geometry")] public OsmPolygon[] Geometry;
        }

        [Serializable]
        [MessagePackObject]
        public class OsmArea : OsmWay
        {
            [Key("area")] public float Area;
        }
        
        [Serializable]
        [MessagePackObject]
        public class OsmBuilding : OsmWay
        {
        }
        
        [Serializable]
        [MessagePackObject]
        public class OsmRoad : OsmWay
        {
        }
        
        /// <summary>
        /// The plain records below use public fields whose names are the keys a name-based
        /// serializer matches, so renaming a field changes what gets read.
        /// </summary>
        public class LatLonCitySuggestions
        {
            public LatLonCitySuggestion[] cities;
            public ResponseStatus status;
            public string version;
        }
        
        [Serializable]
        public class LatLonCitySuggestion
        {
            public long id;
            public long osmId;
            public string name;
            public string iso;
            public string country;
            /// <summary>
            /// Single-precision floats, unlike the double arrays used for positions in
            /// CitySuggestion.
            /// </summary>
            public float lat, lon;
            public int population;
            public int langScore;
            public NameTag[] nameTags;
        }
        
        [Serializable]
        public class CitySuggestions
        {
            public string type;
            public string[] query;
            public CitySuggestion[] features;
            public string attribution;
        }
        
        [Serializable]
        public class CitySuggestion
        {
            public string id;
            public string type;
            public string[] place_type;
            public double relevance;
            public CitySuggestionProperties properties;
            public string text_en;
            public string place_name_en;
            public string text;
            public string place_name;
            public string matching_place_name;
            public double[] center;
            public CitySuggestionGeometry geometry;
            public string address;
            public CitySuggestionContext[] context;
            public string language_en;
            public string language;
            public string matching_text;
        }
        
        [Serializable]
        public class CitySuggestionGeometry
        {
            public string type;
            public double[] coordinates;
        }
        
        [Serializable]
        public class CitySuggestionContext
        {
            public string id;
            public string mapbox_id;
            public string text_en;
            public string text;
            public string wikidata;
            public string language_en;
            public string language;
            public string short_code;
        }
        
        [Serializable]
        public class CitySuggestionProperties
        {
            public string accuracy;
            public string mapbox_id;
            public string wikidata;
            public string category;
            /// <summary>
            /// Nullable, so a missing landmark value stays distinct from false.
            /// </summary>
            public bool? landmark;
            public string address;
            public string foursquare;
            public string maki;
        }
        
        [Serializable]
        public class NameTag
        {
            public string lang;
            public string name;
        }

        [Serializable]
        public class TileStats
        {
            public List<TileLandusage> landusages;
            public List<TileAmenity> amenities;
            /// <summary>
            /// Roads reuse TileAmenity, so each road entry is a type name with a count.
            /// </summary>
            public List<TileAmenity> roads;
            public List<TilePlace> places;
            public TileBuildings buildings;
            /// <summary>
            /// A byte, so the value range is 0 to 255.
            /// </summary>
            public byte connections;
            public ResponseStatus status;
            public string version;
        }
        
        [Serializable]
        public class TileAmenity
        {
            public string type;
            public int count;
        }
        
        [Serializable]
        public class TileLandusage
        {
            public string type;
            public float area;
        }
        
        [Serializable]
        public class TilePlace
        {
            public string name;
            public string type;
            public int zOrder;
            public int population;
        }
        
        [Serializable]
        public class TileBuildings
        {
            public float totalArea;
            public float totalVolume;
            public int count;
        }
        
        /// <summary>
        /// Each member is an array whose length comes from the payload; nothing here checks or
        /// fixes that length.
        /// </summary>
        [MessagePackObject]
        public class ClimateTemperature
        {
            [Key("avgMax")] public float[] AvgMax;
            [Key("avg")] public float[] Avg;
            [Key("avgMin")] public float[] AvgMin;
            [Key("dailyAmp")] public float[] DailyAmp;
            [Key("frostDays")] public float[] FrostDays;
        }
        
        [MessagePackObject]
        public class ClimatePrecipitation
        {
            [Key("normP")] public float[] NormP;
            [Key("wetDays")] public float[] WetDays;
        }
        
        [MessagePackObject]
        public class CityClimate
        {
            [Key("temperature")] public ClimateTemperature Temperature;
            [Key("precipitation")] public ClimatePrecipitation Precipitation;
            [Key("windSpeed")] public float[] WindSpeed;
            [Key("clouds")] public float[] Clouds;
        }
        
        [MessagePackObject]
        public class ElevationData
        {
            /// <summary>
            /// A jagged array, so each row can have its own length; the key "data" matches the
            /// field name.
            /// </summary>
            [Key("data")] public float[][] data;
            [Key("version")] public string Version;
        }
    }
}
