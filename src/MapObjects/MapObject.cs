using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Graphics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// An object of the map that is described on any thread and made into engine objects later,
    /// on the main thread: generators queue it in WorldObjects, which calls Create a few per frame.
    /// Subclasses make their GameObject in CreateObject; Create then files it under
    /// GameObjectParent, gives it the layer and raises OnCreate.
    /// </summary>
    public abstract class MapObject
    {
        private int? _layer;

        public GameObject GameObject { get; protected set; }

        /// <summary>
        /// Where the GameObject goes if CreateObject did not parent it itself.
        /// </summary>
        public Transform GameObjectParent { get; set; }

        public long ID { get; set; }

        public bool IsCreated { get; protected set; }

        /// <summary>
        /// Per-object shader values, used when the object is drawn through a property block.
        /// </summary>
        public MaterialPropertyBlockWrapper MaterialPropertyBlockWrapper { get; set; }

        /// <summary>
        /// Raised once with the new GameObject when the object has been created.
        /// </summary>
        public event Action<GameObject> OnCreate;

        /// <summary>
        /// Must be called on the main thread. Does nothing if the object exists already. A failure
        /// of CreateObject is logged and leaves the object not created, so one bad object does not
        /// stop the others.
        /// </summary>
        public async Task Create(CancellationToken cancellationToken)
        {
            if (IsCreated)
            {
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await CreateObject(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return;
            }

            // Some objects (GraphicTile) finish their creation themselves and raise OnCreated.
            if (IsCreated)
            {
                return;
            }

            if (GameObject != null)
            {
                if (GameObjectParent != null && GameObject.transform.parent == null)
                {
                    GameObject.transform.SetParent(GameObjectParent, true);
                }

                ApplyLayer();
            }

            IsCreated = true;
            OnCreated();
        }

        /// <summary>
        /// Sets the layer of the GameObject and of its children, now if it exists, else on creation.
        /// </summary>
        public void SetGameObjectLayer(int layer)
        {
            _layer = layer;
            if (GameObject != null)
            {
                ApplyLayer();
            }
        }

        /// <summary>
        /// Moves the object by the offset in world space.
        /// </summary>
        public virtual void Translate(Vector3 offset)
        {
            if (GameObject != null)
            {
                GameObject.transform.position += offset;
            }
        }

        protected abstract Task CreateObject(CancellationToken cancellationToken);

        protected abstract void DestroyObject();

        /// <summary>
        /// Raises OnCreate with the GameObject.
        /// </summary>
        protected void OnCreated()
        {
            OnCreate?.Invoke(GameObject);
        }

        private void ApplyLayer()
        {
            if (_layer == null)
            {
                return;
            }

            SetLayer(GameObject.transform, _layer.Value);
        }

        private static void SetLayer(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            for (int i = 0; i < transform.childCount; i++)
            {
                SetLayer(transform.GetChild(i), layer);
            }
        }
    }
}
