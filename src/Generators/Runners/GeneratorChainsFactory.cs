/*
 * Builds every registered generator and its dependencies by reflection, then arranges the
 * generators into a dependency graph of GeneratorChainPart nodes. All of this work happens in the
 * constructor. Types lacking a required config are dropped. Each remaining type is resolved
 * through GetInstance and CreateInstance, which fill the shared instance dictionary and make each
 * generator a child of the generators it depends on. Fixed ordering links are then added for
 * colliding, before-navigation, objects and late generators. Finally, direct links already implied
 * by a longer path are removed, and callers read the finished graph through GetChainRoots and
 * GetAllChainParts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MapOperator.Runtime.Generators.Runners
{
	public class GeneratorChainsFactory
	{
		/// <summary>
		/// Types whose construction is in progress; meeting a type again before it is removed means
		/// a dependency cycle.
		/// </summary>
		private readonly HashSet<Type>                 _beingConstructed;
		/// <summary>
		/// One chain part per constructed generator, keyed by the type it was requested as.
		/// </summary>
		private readonly Dictionary<Type, GeneratorChainPart> _chainParts;
		private readonly HashSet<Type>                 _generatorTypes;
		/// <summary>
		/// Shared with the caller and filled here, so every created object is available to later
		/// injections and to the dictionary's owner.
		/// </summary>
		private readonly Dictionary<Type, object>      _instantiatedTypes;

		private readonly MapGeneratorConfigs _configs;

		private static readonly Type INJECT_ATTRIBUTE = typeof(GeneratorInjectAttribute);


		public GeneratorChainsFactory(HashSet<Type> generatorTypes, Dictionary<Type, object> instantiatedTypes, MapGeneratorConfigs configs)
		{
			_generatorTypes    = generatorTypes;
			_instantiatedTypes = instantiatedTypes;
			_configs           = configs;
			_beingConstructed  = new HashSet<Type>();
			_chainParts        = new Dictionary<Type, GeneratorChainPart>();

			// LinkObjectsGenerators indexes _chainParts with this type or its registered subtype,
			// so it has to be added and built before linking.
			AddGenerator(typeof(WorldObjectsGenerator));
			ValidateGeneratorTypes();
			foreach (var type in _generatorTypes)
			{
				// A type already built as a dependency of an earlier type comes back from the
				// dictionary rather than being created twice. Unless the type carries
				// InjectSpecificTypeAttribute, an already built subtype also satisfies it.
				GetInstance(type, IncludeDerivativesClass(type));
			}

			// The linking steps only add edges on top of the dependency edges made during
			// construction; the unlink pass comes last so it sees every edge.
			LinkCollidingGenerators();
			LinkBeforeNavigationGenerators();
			LinkObjectsGenerators();
			UnlinkChildrenOfChildren();
		}

		private void LinkBeforeNavigationGenerators()
		{
			// Without a navigation generator there is nothing to order against.
			if (!_chainParts.TryGetValue(typeof(NavigationGenerator), out GeneratorChainPart navigationPart))
			{
				return;
			}
			foreach (var pair in _chainParts)
			{
				if (pair.Value.Generator.BeforeNavigation)
				{
					pair.Value.AddChild(navigationPart);
				}
			}
		}

		/// <summary>
		/// Removals are collected first because removing from the HashSet while enumerating it
		/// would throw. A type missing two configs is listed twice, and the second Remove just
		/// returns false.
		/// </summary>
		private void ValidateGeneratorTypes()
		{
			var toRemove = new List<Type>();

			foreach (var type in _generatorTypes)
			{
				foreach (var neededConfigs in GetNeededConfigs(type))
				{
					if (!_configs.HasConfig(neededConfigs))
					{
						Debug.LogError($"{type} don't have {neededConfigs}");
						toRemove.Add(type);
					}
				}
			}

			foreach (var remove in toRemove)
			{
				_generatorTypes.Remove(remove);
			}
		}

		/// <summary>
		/// Lazily yields GeneratorConfig subclasses, not GeneratorConfig itself. It looks at the
		/// parameters of the constructor CreateInstance would pick and at the types of members
		/// marked with the inject attribute.
		/// </summary>
		private IEnumerable<Type> GetNeededConfigs(Type type)
		{
			var constructorInfo = GetConstructorInfo(type);

			var ctorParams      = constructorInfo.GetParameters();
			var generatorConfig = typeof(GeneratorConfig);
			foreach (var param in ctorParams)
			{
				if (param.ParameterType.IsSubclassOf(generatorConfig))
				{
					yield return param.ParameterType;
				}
			}

			IEnumerable<MemberInfo> injectFields = GetInjectFields(type);

			foreach (var injectField in injectFields)
			{
				Type paramType = null;

				if (injectField is FieldInfo fieldInfo)
				{
					paramType = fieldInfo.FieldType;
				}
				else if (injectField is PropertyInfo propInfo)
				{
					paramType = propInfo.PropertyType;
				}

				if (paramType != null)
				{
					if (paramType.IsSubclassOf(generatorConfig))
					{
						yield return paramType;
					}
				}
			}
		}

		public IEnumerable<GeneratorChainPart> GetChainRoots()
		{
			return _chainParts.Values.Where(v => v.IsRootChain);
		}

		public IEnumerable<GeneratorChainPart> GetAllChainParts()
		{
			return _chainParts.Values;
		}

		private void CheckInstantiatedGenerators()
		{
			foreach (var kvp in _instantiatedTypes)
			{
				if (kvp.Value is Generator generator)
				{
					_chainParts.Add(kvp.Key, new GeneratorChainPart(generator));
				}
			}
		}

		/// <summary>
		/// Resolution order: first the exact key. Next comes the first entry in dictionary order
		/// whose key matches: any subtype when includeDerivativesClass is true, otherwise only the
		/// same type. Then null for an optional member whose type is not a registered generator.
		/// Otherwise a new instance is built and stored under the requested type.
		/// </summary>
		private object GetInstance(Type type,bool includeDerivativesClass, bool optional = false)
		{
			if (_instantiatedTypes.ContainsKey(type))
			{
				return _instantiatedTypes[type];
			}

			foreach (var kvp in _instantiatedTypes)
			{
				if (includeDerivativesClass ? type.IsAssignableFrom(kvp.Key) : type == kvp.Key)
				{
					return kvp.Value;
				}
			}

			// An optional member naming a registered generator type is still built, so optional
			// only skips types nobody registered.
			if (optional && !IsGeneratorBind(type))
			{
				return null;
			}
			
			var newInstance = CreateInstance(type);
			
			_instantiatedTypes.Add(type, newInstance);
			
			return newInstance;
		}

		private bool IsGeneratorBind(Type type)
		{
			foreach (var generatorType in _generatorTypes)
			{
				if (generatorType == type)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Builds one object, resolving its dependencies recursively through GetInstance. The type
		/// stays in _beingConstructed from the loop check until the end. That span covers both
		/// constructor parameters and injected members, so a cycle through either throws.
		/// </summary>
		private object CreateInstance(Type type)
		{
			object instance;
			ThrowIfScriptableObject(type);

			var constructorInfo = GetConstructorInfo(type);

			var injectFields = GetInjectFields(type);

			var createGameobject = type.IsSubclassOf(typeof(MonoBehaviour));

			ThrowIfParametersLoop(type);
			var parametersInstances = GetParameters(constructorInfo);

			// A MonoBehaviour gets a new GameObject carrying the component, and the first public
			// method marked with the inject attribute receives resolved arguments. The constructor
			// parameters resolved above are not passed to it, but they still count as dependencies
			// for linking below; the method's own arguments do not.
			if (createGameobject)
			{
				instance = new GameObject(type.Name, type).GetComponent(type);

				var initializeMethod = type.GetMethods()
				                           .FirstOrDefault(f => f.IsDefined(INJECT_ATTRIBUTE, true));

				if (initializeMethod != null)
				{
					object[] parms = GetParameters(initializeMethod);
					initializeMethod.Invoke(instance, parms);
				}
			}
			else
			{
				instance = Activator.CreateInstance(type, parametersInstances);
			}

			var fieldsInstances = InjectFields(injectFields, instance);
			fieldsInstances.AddRange(parametersInstances);

			// Each dependency that has a chain part, matched by its runtime type, becomes a parent
			// of this generator. For example, if B takes A in its constructor, A is built first
			// and A's part gets B as a child.
			if (instance is Generator generator)
			{
				var generatorChainPart = new GeneratorChainPart(generator);
				foreach (var fieldInstance in fieldsInstances)
				{
					if (_chainParts.ContainsKey(fieldInstance.GetType()))
					{
						_chainParts[fieldInstance.GetType()].AddChild(generatorChainPart);
					}
				}

				_chainParts.Add(type, generatorChainPart);
			}

			_beingConstructed.Remove(type);

			return instance;
		}

		/// <summary>
		/// ScriptableObjects cannot be created here and must already be present in the shared
		/// dictionary.
		/// </summary>
		private void ThrowIfScriptableObject(Type type)
		{
			if (type.BaseType == typeof(ScriptableObject) ||
			    type.IsSubclassOf(typeof(ScriptableObject)))
			{
				throw new ArgumentNullException(type.Name, $"Instance of {type.Name} not provided");
			}
		}

		/// <summary>
		/// Picks the public constructor with the most parameters; on a tie the earliest in
		/// GetConstructors order wins. For example, constructors with 0 and 2 parameters give the
		/// 2-parameter one. A type with no public constructor, such as an interface, throws.
		/// </summary>
		private ConstructorInfo GetConstructorInfo(Type type)
		{
			ConstructorInfo[] constructors = type.GetConstructors();

			if (constructors == null || constructors.Length == 0)
			{
				throw new ArgumentException("Type don't have constructor", type.Name);
			}

			ConstructorInfo constructorInfo = constructors[0];

			for (int i = 1; i < constructors.Length; i++)
			{
				if (constructorInfo.GetParameters().Length < constructors[i].GetParameters().Length)
				{
					constructorInfo = constructors[i];
				}
			}

			return constructorInfo;
		}

		/// <summary>
		/// Each parameter is resolved with subtypes allowed, so an interface or base-type parameter
		/// accepts any instance whose key is assignable to it.
		/// </summary>
		private object[] GetParameters(MethodBase constructorInfo)
		{
			var constructorParameters = constructorInfo.GetParameters();

			var instances = new object[constructorParameters.Length];

			for (var i = 0; i < constructorParameters.Length; i++)
			{
				var constructorParameter = constructorParameters[i];

				instances[i] = GetInstance(constructorParameter.ParameterType, true);
			}

			return instances;
		}

		/// <summary>
		/// Sets each inject-marked field or property and returns the non-null values, which
		/// CreateInstance treats as dependencies for linking.
		/// </summary>
		private List<object> InjectFields(IEnumerable<MemberInfo> members, object instance)
		{
			var instances = new List<object>();

			foreach (var memberInfo in members)
			{
				object fieldInstance;
				var    injectAtribute = memberInfo.GetCustomAttribute<GeneratorInjectAttribute>();
				switch (memberInfo.MemberType)
				{
					case MemberTypes.Field:
						fieldInstance = GetInstance(((FieldInfo) memberInfo).FieldType, IncludeDerivativesClass(memberInfo), injectAtribute.IsOptional);
						((FieldInfo) memberInfo).SetValue(instance, fieldInstance);
						break;
					case MemberTypes.Property:
						fieldInstance = GetInstance(((PropertyInfo) memberInfo).PropertyType, IncludeDerivativesClass(memberInfo), injectAtribute.IsOptional);
						((PropertyInfo) memberInfo).SetValue(instance, fieldInstance);
						break;
					default:
						continue;
				}

				if(fieldInstance != null)
					instances.Add(fieldInstance);
			}

			return instances;
		}

		/// <summary>
		/// Used with both types and members; it is false only when InjectSpecificTypeAttribute is
		/// present, which restricts GetInstance to an exact type match.
		/// </summary>
		public bool IncludeDerivativesClass(MemberInfo memberInfo)
		{
			return !memberInfo.IsDefined(typeof(InjectSpecificTypeAttribute), true);
		}

		/// <summary>
		/// Example: A needs B and B needs A. A and B are added, then the second attempt to add A
		/// fails and throws.
		/// </summary>
		private void ThrowIfParametersLoop(Type type)
		{
			if (!_beingConstructed.Add(type))
			{
				throw new StackOverflowException($"Generator dependecies loop for type: {type.FullName}");
			}
		}

		/// <summary>
		/// Chains colliding generators in ascending Priority, each one the parent of the next;
		/// priorities 5, 1 and 3 give 1, then 3, then 5. OrderBy is stable, so equal priorities
		/// keep their _chainParts order.
		/// </summary>
		private void LinkCollidingGenerators()
		{
			var objectsGenerators = new List<GeneratorChainPart>();

			foreach (var pair in _chainParts)
			{
				if (pair.Value.Generator is CollidingMapObjectsGenerator)
				{
					objectsGenerators.Add(pair.Value);
				}
			}

			objectsGenerators = objectsGenerators.OrderBy(x => ((CollidingMapObjectsGenerator) x.Generator).Priority).ToList();
			
			for (int i = 0; i < objectsGenerators.Count - 1; i++)
			{
				// Skips an edge the dependency pass already made, so the same pair is not linked
				// twice.
				if (!objectsGenerators[i].GetChildren().Contains(objectsGenerators[i + 1]))
				{
					objectsGenerators[i].AddChild(objectsGenerators[i + 1]);
				}
			}
		}

		/// <summary>
		/// Removes direct parent links that a longer path already implies, walking depth first from
		/// every root.
		/// </summary>
		private void UnlinkChildrenOfChildren()
		{
			foreach (var chainRoot in GetChainRoots())
			{
				UnlinkChainRecursive(chainRoot, new List<GeneratorChainPart>());
			}
		}

		/// <summary>
		/// parents holds the path from the root. Each path entry except the last, which is the
		/// direct parent on this path, is unlinked if it is also a direct parent of this part. For
		/// example, with edges A to B, B to C and A to C, visiting C along A, B finds A among C's
		/// parents and unlinks it.
		/// </summary>
		private void UnlinkChainRecursive(GeneratorChainPart currentChain, List<GeneratorChainPart> parents)
		{
			var currentParents = currentChain.GetParents().ToList();
			for (int i = 0; i < parents.Count - 1; i++)
			{
				for (int j = 0; j < currentParents.Count; j++)
				{
					if (parents[i] == currentParents[j])
					{
						currentChain.UnlinkParent(parents[i]);
					}
				}
			}

			parents.Add(currentChain);

			// Children are copied because unlinking during recursion changes these collections; a
			// child no longer listing this part as a parent is not descended into.
			foreach (var child in currentChain.GetChildren().ToList())
			{
				if (child.GetParents().Contains(currentChain))
				{
					UnlinkChainRecursive(child, parents);
				}
			}

			// Pops this part so sibling branches see the correct path.
			parents.Remove(currentChain);
		}

		private IEnumerable<MemberInfo> GetInjectFields(Type type)
		{
			return GetFields(type).Where(f => f.IsDefined(INJECT_ATTRIBUTE, true));
		}

		/// <summary>
		/// Walks each level up to object with DeclaredOnly, so private members of base classes are
		/// found and none appear twice.
		/// </summary>
		private List<MemberInfo> GetFields(Type type)
		{
			var fields = new List<MemberInfo>();

			if (type == null || type == typeof(object))
			{
				return fields;
			}

			BindingFlags flags = BindingFlags.Public
			                   | BindingFlags.NonPublic
			                   | BindingFlags.Instance
			                   | BindingFlags.DeclaredOnly;
			fields.AddRange(type.GetFields(flags));
			fields.AddRange(type.GetProperties(flags));
			fields.AddRange(GetFields(type.BaseType));
			return fields;
		}

		private void AddGenerator(Type type)
		{
			// A registered subtype of the requested type counts as already present, so the base
			// type is not added again and the subtype is built in its place.
			if (GetGenerator(type) == null)
			{
				_generatorTypes.Add(type);
			}

			GetInstance(GetGenerator(type), IncludeDerivativesClass(type));
		}

		/// <summary>
		/// Returns the first registered type equal to or derived from the given one, in HashSet
		/// order, or null.
		/// </summary>
		private Type GetGenerator(Type type)
		{
			foreach (var generatorType in _generatorTypes)
			{
				if (generatorType == type || generatorType.IsSubclassOf(type))
				{
					return generatorType;
				}
			}

			return null;
		}

		/// <summary>
		/// Each map-objects generator becomes a parent of the world objects generator and each late
		/// generator its child, so late generators follow all object generators. Matching uses the
		/// registration key, which must be a strict subclass.
		/// </summary>
		private void LinkObjectsGenerators()
		{
			var objectsGeneratorType = GetGenerator(typeof(WorldObjectsGenerator));
			var objectsGenerator     = _chainParts[objectsGeneratorType];
			var objectsType          = typeof(MapObjectsGenerator);
			var lateGeneratorType    = typeof(LateGenerator);

			foreach (var pair in _chainParts)
			{
				if (pair.Key == objectsGeneratorType) continue;
				if (pair.Key.IsSubclassOf(objectsType))
				{
					pair.Value.AddChild(objectsGenerator);
				}

				if (pair.Key.IsSubclassOf(lateGeneratorType))
				{
					objectsGenerator.AddChild(pair.Value);
				}
			}
		}
	}
}
