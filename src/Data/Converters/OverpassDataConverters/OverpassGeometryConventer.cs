/*
 * Converts OsmSharp complete objects into the map's geometry types, in Mercator meters via
 * MercatorGrid. A node becomes a coordinate and a way becomes one polygon without holes. A
 * relation is walked member by member: nested relations recurse, ways with the hole role become
 * holes, and all other ways become outer polygons. Every point list goes through NodesToPolygon,
 * which reverses it when IsClockwise says so, so outlines and holes end up with the same winding.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Units;
using OsmSharp;
using OsmSharp.Complete;
using UnityEngine;

namespace MapOperator.Runtime.Data.Converters.OverpassDataConverters
{
    public static class OverpassGeometryConventer
    {
        /// <summary>
        /// This field is public and mutable. A relation member becomes a hole only when its Role
        /// equals this string exactly, case included.
        /// </summary>
        public static string HoleKeyword = "inner";

        public static GeoMetersCoordinates CompleteOsmGeoToGeoMeterCoordinates(ICompleteOsmGeo completeOsm)
        {
            if (completeOsm is Node node)
            {
                // Longitude and Latitude are nullable, so .Value throws when a node carries no
                // coordinates.
                return MercatorGrid.LatLonToMeters(new GeoCoordinate((Longitude)node.Longitude.Value,
                    (Latitude)node.Latitude.Value));
            }

            // Anything other than a node is rejected, including a way passed here by mistake.
            throw new ArgumentException("Trying to convert non node object into point");
        }
        
        public static OsmPolygon NodesToGeometry(Node[] nodes)
        {
            return new OsmPolygon()
            {
                Polygon = NodesToPolygon(nodes),
                Holes = Array.Empty<OsmGeometry>()
            };
        }
        
        public static OsmGeometry NodesToPolygon(Node[] nodes)
        {
            List<GeoMetersCoordinates> coords = new List<GeoMetersCoordinates>();
            foreach (var node in nodes)
            {
                coords.Add(CompleteOsmGeoToGeoMeterCoordinates(node));
            }
            
            if (IsClockwise(coords))
            {
                coords.Reverse();
            }

            return new OsmGeometry()
            {
                Points = coords.ToArray()
            };
        }
        
        public static bool IsClockwise(List<GeoMetersCoordinates> coords)
        {
            // This is a shoelace-style sum over the edges, with the last point wrapping back to
            // the first. Example: (0,0),(1,0),(1,1),(0,1) gives 0 + 0 - 2 + 0 = -2, so the result
            // is not clockwise. An empty list gives 0 and false, and a closed way that repeats its
            // first node only adds a zero-length edge.
            double accumulator = 0;
            for (int i = 0; i < coords.Count; ++i)
            {
                var current = coords[i];
                var next = coords[(i+1) % coords.Count];
                accumulator += (next.Mx - current.Mx) * (next.My + current.My);
            }
            
            return accumulator > 0;
        }

        public static List<OsmPolygon> CompleteOsmGeoToOsmGeometries(ICompleteOsmGeo geo)
        {
            List<OsmPolygon> geometries = new List<OsmPolygon>();
            // Only ways and relations produce geometry; any other object, such as a lone node,
            // gives an empty list.
            if (geo is CompleteWay way)
            {
                geometries.Add(NodesToGeometry(way.Nodes));
            }
            else if (geo is CompleteRelation relation)
            {
                geometries.AddRange(CompleteRelationToOsmGeometries(relation));
            }

            return geometries;
        }

        public static List<OsmPolygon> CompleteRelationToOsmGeometries(CompleteRelation geoRelation)
        {
            List<OsmPolygon> geometries = new List<OsmPolygon>();
            List<OsmGeometry> holes = new List<OsmGeometry>();
            List<OsmPolygon> outerPolygons = new List<OsmPolygon>();
            foreach (var member in geoRelation.Members)
            {
                // Polygons from a nested relation are appended as they come, with their own holes,
                // and never receive holes from this relation.
                if (member.Member is CompleteRelation innerRelation)
                {
                    geometries.AddRange(CompleteOsmGeoToOsmGeometries(member.Member));
                }
                else if (member.Member is CompleteWay innerWay)
                {
                    // Any role other than the hole keyword counts as outer, including an empty
                    // role. Node members are skipped.
                    if (member.Role == HoleKeyword)
                    {
                        holes.Add(NodesToPolygon(innerWay.Nodes));
                    }
                    else
                    {
                        outerPolygons.Add(NodesToGeometry(innerWay.Nodes));
                    }
                }
            }

            // Holes go to the outer polygon only when there is exactly one. With several outers or
            // none, the holes are logged and dropped.
            if (outerPolygons.Count == 1)
            {
                outerPolygons[0].Holes = holes.ToArray(); 
            }
            else if (holes.Count > 0)
            {
                Debug.LogError("OsmRelation with holes and multiple outer geometries. This is not supported... yet?");
            }
            
            geometries.AddRange(outerPolygons);
            return geometries;
        }
        
        /// <summary>
        /// Sums the straight segment lengths between consecutive nodes in Mercator meters, as
        /// floats. The reversal inside NodesToPolygon does not change the total, and a way with
        /// fewer than two nodes gives 0.
        /// </summary>
        public static float GetWayLength(CompleteWay way)
        {
            float length = 0;
            var polygon = OverpassGeometryConventer.NodesToPolygon(way.Nodes);
            for (int i = 0; i < polygon.Points.Length-1; i++)
            {
                Vector2 v1 = new Vector2((float)polygon.Points[i].Mx, (float)polygon.Points[i].My);
                Vector2 v2 = new Vector2((float)polygon.Points[i+1].Mx, (float)polygon.Points[i+1].My);
                length += Vector2.Distance(v1, v2);
            }

            return length;
        }
    }
}
