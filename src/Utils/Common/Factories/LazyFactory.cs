using System;
using System.Collections.Generic;

namespace MapOperator.Runtime.Utils.Common.Factories
{
    /// <summary>
    /// Maps a key type to a creator registered by the subclass; each product is created on its
    /// first request and then reused.
    /// </summary>
    public abstract class LazyFactory<T>
    {
        private readonly Dictionary<Type, Func<T>> _creators = new Dictionary<Type, Func<T>>();
        private readonly Dictionary<Type, T> _created = new Dictionary<Type, T>();

        /// <summary>
        /// Registering the same key again replaces its creator.
        /// </summary>
        protected void Register(Type key, Func<T> create)
        {
            _creators[key] = create;
            _created.Remove(key);
        }

        /// <summary>
        /// The product for the key, created on first use; false when nothing is registered for it.
        /// </summary>
        public bool TryGet(Type key, out T product)
        {
            if (_created.TryGetValue(key, out product)) return true;
            if (!_creators.TryGetValue(key, out Func<T> create)) return false;

            product = create();
            _created.Add(key, product);
            return true;
        }
    }
}
