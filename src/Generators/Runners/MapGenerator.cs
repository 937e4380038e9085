/*
 * Assembles the shared instance dictionary for one map generation and runs it. The constructor
 * merges the builder's instances and adds the grid, position mapper, a default map bound provider
 * and an objects database. Only after deriving a generation ID from those contents does it hand
 * the dictionary to GeneratorChainsFactory, whose generators can inject any of these.
 * GenerateAsync loads saved generator state, starts every chain part together, and saves state
 * only when nothing was loaded. Progress is averaged over all parts and throttled, and Dispose
 * disposes every disposable instance in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Databases;
using MapOperator.Runtime.Generators.Exceptions;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Threads;
using Pathfinding.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace MapOperator.Runtime.Generators.Runners
{
	public sealed class MapGenerator : IDisposable
	{
		private readonly HashSet<Type>                 _generatorTypes;
		private readonly Dictionary<Type, object>      _instantiatedTypes;
		private readonly MapSerializer                 _mapSerializer;
		public readonly  GeneratorChainsFactory        GeneratorChainsFactory;
		/// <summary>
		/// Zero means not yet computed.
		/// </summary>
		private          int                           _generationHashCode;
		/// <summary>
		/// Number of parts started by GenerateChain; the divisor for average progress.
		/// </summary>
		private          int                           _generatorCount;
		private          IDatabase<GameObject>         _objectsDatabase;
		public event Action<float>             OnProgressUpdated;
		/// <summary>
		/// Time since the last progress report, used to limit reports to one per 100 ms.
		/// </summary>
		private readonly Stopwatch             _progressUpdateStopwatch = Stopwatch.StartNew();

		
		public MapGenerator(MapGeneratorBuilder builder)
		{

			UrlDownloader.Initialize(false);
			_generatorTypes    = builder.GeneratorTypes;
			_instantiatedTypes = new Dictionary<Type, object>();
			
			_instantiatedTypes.Merge(builder.InstantiatedTypes);
			// The grid is registered as TileGrid, the key GetGenerationHashCode later looks up.
			_instantiatedTypes.Add(typeof(TileGrid), builder.TileGrid);
			// Add throws ArgumentException if a key is already present after the merge.
			_instantiatedTypes.Add(typeof(IPositionMapper), builder.PosMapper);

			// These two run before the ID is computed because the hash covers every key in the
			// dictionary; GenerationID is added afterwards, so it is not part of its own hash.
			ValidateMapBoundProvider(builder);
			InitializeObjectsDatabase();

			var generationID = new GenerationID(GetGenerationHashCode());
			_instantiatedTypes.Add(typeof(GenerationID), generationID);
			// Requires an entry under typeof(MapConfig), or the indexer throws; a value of another
			// type reaches the serializer as null.
			_mapSerializer = new MapSerializer(generationID, _instantiatedTypes[typeof(MapConfig)] as MapConfig);

			// The factory adds every generator and dependency it builds to this same dictionary.
			GeneratorChainsFactory = new GeneratorChainsFactory(_generatorTypes, _instantiatedTypes, builder.Configs);
		}

		private void ValidateMapBoundProvider(MapGeneratorBuilder builder)
		{
			// A provider supplied by the builder is kept; otherwise one is built from the grid and
			// position mapper.
			if (!_instantiatedTypes.ContainsKey(typeof(IMapBoundProvider)))
			{
				_instantiatedTypes.Add(typeof(IMapBoundProvider), new MapBoundProvider(builder.TileGrid, builder.PosMapper));
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public event Action<MapGenerator> OnGeneratorFinish;

		/// <summary>
		/// Registers every GameObject of every MapObjectsGeneratorConfig under its name; null
		/// entries are skipped and a rejected Add only logs a warning.
		/// </summary>
		private void InitializeObjectsDatabase()
		{
			_objectsDatabase = new MapObjectsDatabase();
			foreach (var instance in _instantiatedTypes.Values)
			{
				if (instance is MapObjectsGeneratorConfig mapObjectsConfig)
				{
					foreach (var item in mapObjectsConfig.GetGameObjects())
					{
						if (item == null) continue;
						if (!_objectsDatabase.Add(item.name, item))
						{
							Debug.LogWarning($"Not added object from {mapObjectsConfig}");
						}
					}
				}
			}

			_instantiatedTypes.Add(typeof(IDatabase<GameObject>), _objectsDatabase);
		}

		/// <summary>
		/// Runs the three stages in order, with load and save on pool threads. The token source is
		/// disposed when the stages end. If a stage throws or is cancelled, the exception
		/// propagates and neither OnGeneratorFinish nor DestroySelf runs.
		/// </summary>
		public async Task GenerateAsync(CancellationTokenSource cancellationTokenSource)
		{
			MainThreadDispatcher.InitUnityThread(false);
			using (cancellationTokenSource)
			{
				await Task.Run(DeserializeGenerators, cancellationTokenSource.Token);

				await GenerateChain(GeneratorChainsFactory, cancellationTokenSource.Token);

				await Task.Run(SerializeGenerators, cancellationTokenSource.Token);
			}

			OnGeneratorFinish?.Invoke(this);
			MainThreadDispatcher.DestroySelf();
		}

		/// <summary>
		/// Starts Generate on every part at once and waits for all; this method imposes no order
		/// between parts. The final UpdateProgress bypasses the throttle, so the last report covers
		/// finished work.
		/// </summary>
		private async Task GenerateChain(GeneratorChainsFactory generatorChainsFactory, CancellationToken token)
		{
			var generatorChainParts = generatorChainsFactory.GetAllChainParts();
			
			var generateTasks = new List<Task>();

			foreach (var generatorChainPart in generatorChainParts)
			{
				generatorChainPart.Generator.OnProgressUpdated += UpdateProgress;
				generateTasks.Add(generatorChainPart.Generate(token));
				_generatorCount++;
			}
			
			await Task.WhenAll(generateTasks);
			
			UpdateProgress();
		}

		private void UpdateProgress(Generator generator)
		{
			if (_progressUpdateStopwatch.ElapsedMilliseconds < 100) return;

			UpdateProgress();
		}

		/// <summary>
		/// Averages Progress over all parts: three parts at 1, 0.5 and 0 report 1.5 / 3 = 0.5. With
		/// no parts started, 0f / 0 gives NaN.
		/// </summary>
		private void UpdateProgress()
		{
			_progressUpdateStopwatch.Restart();
			var summaryProgress = 0f;
			foreach (var chainPart in GeneratorChainsFactory.GetAllChainParts())
			{
				summaryProgress += chainPart.Generator.Progress;
			}

			OnProgressUpdated?.Invoke(summaryProgress / _generatorCount);
		}

		private async Task GenerateChainWithoutNesting(GeneratorChainsFactory generatorChainsFactory, CancellationToken token)
		{
			var chainRoots = generatorChainsFactory.GetChainRoots().ToArray();

			var generateTasks = new List<Task>();
			foreach (var chainRoot in chainRoots)
			{
				generateTasks.Add(chainRoot.Generator.RunAsync(token));
			}

			await Task.WhenAll(generateTasks);

			foreach (var chainRoot in chainRoots)
			{
				var children = new List<HashSet<GeneratorChainPart>>();
				chainRoot.GetChildren(ref children);
				foreach (var childrenBranch in children)
				{
					generateTasks.ClearFast();
					foreach (var branchPart in childrenBranch)
					{
						if (branchPart.AreParentsDone())
						{
							generateTasks.Add(branchPart.Generator.RunAsync(token));
						}
					}

					await Task.WhenAll(generateTasks);
				}
			}
		}

		private void DeserializeGenerators()
		{
			_mapSerializer.LoadFile();
			// With no saved data, generators receive no saved state.
			if (!_mapSerializer.HasData()) return;

			foreach (var chainPart in GeneratorChainsFactory.GetAllChainParts())
			{
				DeserializeGenerator(chainPart.Generator);
			}
		}

		/// <summary>
		/// Errors are logged rather than rethrown, so one failing generator does not stop the
		/// others.
		/// </summary>
		private void DeserializeGenerator(Generator generator)
		{
			if (generator is ISerializedGenerator serializedGenerator)
			{
				try
				{
					_mapSerializer.DeserializeGenerator(serializedGenerator);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
		}

		private void SerializeGenerators()
		{
			// Saves only when no saved data was loaded, so loaded data is not written back.
			if (_mapSerializer.HasData()) return;

			foreach (var chainPart in GeneratorChainsFactory.GetAllChainParts())
			{
				SerializeGenerator(chainPart.Generator);
			}

			_mapSerializer.SaveFile();
		}

		private void SerializeGenerator(Generator generator)
		{
			if (generator is ISerializedGenerator serializedGenerator)
			{
				try
				{
					_mapSerializer.SerializeGenerator(serializedGenerator);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
		}

		/// <summary>
		/// Returns the result of the first instance, in dictionary order, implementing
		/// IHasResult&lt;TResult&gt;; with none it throws.
		/// </summary>
		public TResult GetResult<TResult>()
		{
			foreach (var instantiatedType in _instantiatedTypes)
			{
				if (instantiatedType.Value is IHasResult<TResult> hasResult)
				{
					return hasResult.GetResult();
				}
			}

			throw new GeneratorWithResultNotFoundException<TResult>();
		}


		/// <summary>
		/// Concatenates the grid's string form, every generator type and every instance key, then
		/// hashes the text; the text depends on both collections' enumeration order. A hash that is
		/// genuinely zero is recomputed on each call, giving the same result.
		/// </summary>
		private int GetGenerationHashCode()
		{
			if (_generationHashCode == 0)
			{
				var hashCodeBuilder = new StringBuilder();

				hashCodeBuilder.Append(_instantiatedTypes[typeof(TileGrid)]);

				foreach (var generatorType in _generatorTypes)
				{
					hashCodeBuilder.Append(generatorType);
				}

				foreach (var instantiatedType in _instantiatedTypes.Keys)
				{
					hashCodeBuilder.Append(instantiatedType);
				}

				_generationHashCode = (int)hashCodeBuilder.ToString().GetDeterministicHashCode();
			}

			return _generationHashCode;
		}

		private void ReleaseUnmanagedResources()
		{
			OnGeneratorFinish = null;
			OnProgressUpdated = null;
		}

		/// <summary>
		/// The finalizer path only clears events; disposing instances and the forced GC.Collect
		/// happen only on an explicit Dispose.
		/// </summary>
		private void Dispose(bool disposing)
		{
			ReleaseUnmanagedResources();
			if (disposing)
			{
				DisposeInstantiatedTypes();
				GC.Collect();
			}
		}

		private void DisposeInstantiatedTypes()
		{
			foreach (var instance in _instantiatedTypes.Values)
			{
				if (instance is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
		}

		~MapGenerator()
		{
			Dispose(false);
		}

		/// <summary>
		/// Exact key lookup only, unlike the factory's GetInstance, which also accepts subtypes;
		/// the cast throws InvalidCastException if the stored value is not a T.
		/// </summary>
		public T GetInstance<T>()
		{
			if (_instantiatedTypes.ContainsKey(typeof(T)))
			{
				return (T)_instantiatedTypes[typeof(T)];
			}
			throw new ArgumentException($"Map Generator don't contains type {typeof(T)}");
		}
		
	}
}
