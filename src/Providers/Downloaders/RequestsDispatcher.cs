/*
 * Chooses servers for a request. Storage servers are tried first, in configured order, and then
 * generate servers, starting at a random one and cycling until a response passes the request's
 * validation. Each server is wrapped in a ServerDownloadQueue that limits its concurrent
 * downloads. A non-empty "mapOperatorTestServer" PlayerPrefs string replaces the whole setup with
 * a single parameters-type generate server and no storage servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Providers.Exceptions;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;
using Random = System.Random;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class RequestsDispatcher : IRequestsDispatcher
    {
        private ServerDownloadQueue[] _generateServers;
        private readonly ServerDownloadQueue[] _storageServers;

        public RequestsDispatcher(ServersConfig serversConfig)
        {
            var tmpServers = new List<ServerDownloadQueue>();

            // With a test server set, storage servers are skipped entirely, so the storage loop in
            // GetURLResponse does nothing.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("mapOperatorTestServer")))
            {
                foreach (var config in serversConfig.StorageServers)
                {
                    tmpServers.Add(new ServerDownloadQueue(config));
                }

                _storageServers = tmpServers.ToArray();
            }
            else
            {
                _storageServers = Array.Empty<ServerDownloadQueue>();
            }
            
            // The same list is reused for generate servers, so it must be emptied first or storage
            // servers would end up in both arrays.
            tmpServers.Clear();
            
            InitializeGenerateServers(serversConfig, tmpServers);
        }

        private void InitializeGenerateServers(ServersConfig serversConfig, List<ServerDownloadQueue> tmpServers)
        {
            var testServer = PlayerPrefs.GetString("mapOperatorTestServer");

            if (!string.IsNullOrEmpty(testServer))
            {
                tmpServers.Add(new ServerDownloadQueue(new ServerSpecification
                {
                    Url = testServer,
                    MaxRequests = 3,
                    RequestType = RequestType.Parameters
                }));
            }
            else
            {
                foreach (var config in serversConfig.GenerateServers)
                {
                    tmpServers.Add(new ServerDownloadQueue(config));
                }
            }

            // The order is shuffled once here, and GetURLResponse also starts at a random index.
            tmpServers.Shuffle();
            _generateServers = tmpServers.ToArray();
        }

        public async Task<URLResponse> GetURLResponse(URLRequest request, CancellationToken token)
        {
            URLResponse response = null;

            // The first storage server to return any non-null response wins. That response is
            // validated only by the while condition below, so an invalid one still falls through
            // to generate servers.
            for (var i = 0; i < _storageServers.Length && response == null; i++) 
                response = await _storageServers[i].Download(request, token);

            var startingIndex = new Random().Next(_generateServers.Length);
            var serverIterator = startingIndex;

            while (response == null || !request.ValidateResponse(response))
            {
                token.ThrowIfCancellationRequested();
                
                response = await _generateServers[serverIterator].Download(request, token);
                // A missing response, missing data or a response that fails validation moves to
                // the next server.
                if (!request.ValidateResponse(response))
                {
                    serverIterator++;
                    if (serverIterator >= _generateServers.Length)
                        serverIterator = 0;
                    // Wrapping back to the start index means every generate server failed once.
                    // For example, with three servers and start 1, the order tried is 1, 2, 0, and
                    // then it throws.
                    if (serverIterator == startingIndex)
                    {
                        // A null response, as from a server whose request type the request has no
                        // URL for, reports code 0.
                        var code = response != null ? response.Code : 0;
                        throw new FailedToDownloadException(request.ToString(), code);
                    }
                }
            }

            return response;
        }
    }
}
