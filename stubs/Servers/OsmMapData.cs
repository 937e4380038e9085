// OSM map data read from .osm files and cut to a bounding box the way the OSM API's map call cuts it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MapOperator.Servers
{
    public class OsmMapData
    {
        private readonly List<XElement> _nodes = new List<XElement>();
        private readonly List<XElement> _ways = new List<XElement>();
        private readonly List<XElement> _relations = new List<XElement>();

        public static OsmMapData Load(IEnumerable<string> osmFiles)
        {
            OsmMapData data = new OsmMapData();
            foreach (string file in osmFiles)
            {
                XElement osm = XDocument.Load(file).Root;
                data._nodes.AddRange(osm.Elements("node"));
                data._ways.AddRange(osm.Elements("way"));
                data._relations.AddRange(osm.Elements("relation"));
            }

            return data;
        }

        /// <summary>
        /// The nodes inside the box, the ways that touch it with all their nodes, and the relations that have a member
        /// among those (or among such relations) with all their way and node members; in OSM XML order.
        /// </summary>
        public XDocument Cut(double west, double south, double east, double north)
        {
            // The OSM API rejects a box over 0.25 square degrees or with more than 50,000 nodes;
            // this stub cuts any box.
            HashSet<long> nodeIds = new HashSet<long>(_nodes.Where(n => IsInside(n, west, south, east, north)).Select(Id));
            HashSet<long> wayIds = new HashSet<long>(_ways.Where(w => NodeRefs(w).Any(nodeIds.Contains)).Select(Id));
            HashSet<long> relationIds = new HashSet<long>();
            // The OSM API adds the parents of found relations one level only; this loop repeats
            // until none joins, so it climbs relation nesting to any depth.
            bool grew = true;
            while (grew)
            {
                grew = false;
                foreach (XElement relation in _relations.Where(r => !relationIds.Contains(Id(r))))
                {
                    if (Members(relation).Any(m => m.type == "node" && nodeIds.Contains(m.id) || m.type == "way" && wayIds.Contains(m.id)
                                                   || m.type == "relation" && relationIds.Contains(m.id)))
                    {
                        relationIds.Add(Id(relation));
                        grew = true;
                    }
                }
            }

            // The OSM API leaves out relation members outside the box; this stub adds every way
            // and node member of each chosen relation, and the next loop then adds those ways'
            // nodes.
            foreach (XElement relation in _relations.Where(r => relationIds.Contains(Id(r))))
            {
                foreach ((string type, long id, string _) in Members(relation))
                {
                    if (type == "way") wayIds.Add(id);
                    else if (type == "node") nodeIds.Add(id);
                }
            }

            foreach (XElement way in _ways.Where(w => wayIds.Contains(Id(w))))
            {
                nodeIds.UnionWith(NodeRefs(way));
            }

            XElement bounds = new XElement("bounds",
                new XAttribute("minlat", Format(south)), new XAttribute("minlon", Format(west)),
                new XAttribute("maxlat", Format(north)), new XAttribute("maxlon", Format(east)));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement("osm", new XAttribute("version", "0.6"), new XAttribute("generator", "MapOperator stand-in"), bounds,
                    _nodes.Where(n => nodeIds.Contains(Id(n))),
                    _ways.Where(w => wayIds.Contains(Id(w))),
                    _relations.Where(r => relationIds.Contains(Id(r)))));
        }

        public static byte[] ToBytes(XDocument document)
        {
            using MemoryStream stream = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                document.Save(writer);
            }

            return stream.ToArray();
        }

        public static long Id(XElement element) => long.Parse((string)element.Attribute("id"), CultureInfo.InvariantCulture);

        public static Dictionary<string, string> Tags(XElement element) =>
            element.Elements("tag").ToDictionary(t => (string)t.Attribute("k"), t => (string)t.Attribute("v"));

        public static IEnumerable<(string type, long id, string role)> Members(XElement relation) =>
            relation.Elements("member").Select(m => ((string)m.Attribute("type"), long.Parse((string)m.Attribute("ref"), CultureInfo.InvariantCulture),
                (string)m.Attribute("role") ?? ""));

        private static IEnumerable<long> NodeRefs(XElement way) =>
            way.Elements("nd").Select(nd => long.Parse((string)nd.Attribute("ref"), CultureInfo.InvariantCulture));

        private static bool IsInside(XElement node, double west, double south, double east, double north)
        {
            double lat = double.Parse((string)node.Attribute("lat"), CultureInfo.InvariantCulture);
            double lon = double.Parse((string)node.Attribute("lon"), CultureInfo.InvariantCulture);
            return lat >= south && lat <= north && lon >= west && lon <= east;
        }

        private static string Format(double value) => value.ToString("0.0000000", CultureInfo.InvariantCulture);
    }
}
