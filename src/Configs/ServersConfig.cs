/*
 * Describes server entries and how request paths are built. ServersConfig keeps two lists of
 * ServerSpecification, one for storage servers and one for generation servers. Each specification
 * carries a URL, a request type and a maximum request count that defaults to 5.
 * RequestSpecification holds a servlet, directory, custom parameters, a repeat number and a
 * version, and composes its request path from servlet and version.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [CreateAssetMenu(fileName = "ServersConfig", menuName = "MapOperator/Configs/Servers")]
    public class ServersConfig : ScriptableObject
    {
        public List<ServerSpecification> StorageServers { get => storageServers; set => storageServers = value; }
        
        public List<ServerSpecification> GenerateServers { get => generateServers; set => generateServers = value; }
        
        [SerializeField] private List<ServerSpecification> storageServers;

        [SerializeField] private List<ServerSpecification> generateServers;
        
        /// <summary>
        /// Starts with no storage servers and one default generation server. Serialized data loaded
        /// into the asset replaces these lists afterwards.
        /// </summary>
        public ServersConfig()
        {
            storageServers = new List<ServerSpecification>();
            generateServers = new List<ServerSpecification>() { new ServerSpecification() };
        }
    }

    [Serializable]
    public class ServerSpecification
    {
        public string Url { get => url; set => url = value; }
        [SerializeField] private string url;
        
        public RequestType RequestType { get => requestType; set => requestType = value; }
        [SerializeField] private RequestType requestType;
        
        public int MaxRequests { get => maxRequests; set => maxRequests = value; }
        [SerializeField] private int maxRequests = 5;
    }

    [Serializable]
    public class RequestSpecification
    {
        public string Request => GetRequest(servlet, version);
        
        [SerializeField] private string servlet;
        /// <summary>
        /// The servlet is write-only from outside and is read back only through Request.
        /// </summary>
        public string Servlet { set => servlet = value; }

        public string Directory { get => directory; set => directory = value; }
        [SerializeField] private string directory;

        public string[] CustomParameters { get => customParameters; set => customParameters = value; }
        [SerializeField] private string[] customParameters;

        public int RepeatNumber { get => repeatNumber; set => repeatNumber = value; }
        [SerializeField] private int repeatNumber;

        public int Version { get => version; set => version = value; }
        [SerializeField] private int version = 1;
        

        /// <summary>
        /// A positive version becomes a path prefix: servlet "tiles" with version 2 gives
        /// "v2/tiles". Version 0 or below returns the servlet unchanged.
        /// </summary>
        public static string GetRequest(string servlet, int version)
        {
            if (version > 0)
                return $"v{version}/{servlet}";

            return servlet;
        }
    }
}
