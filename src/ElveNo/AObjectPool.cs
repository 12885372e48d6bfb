/*
 * A generic reuse pool that hands out objects from a queue or makes new ones on demand, along with
 * shared static pools for lists and dictionaries. Get takes a queued instance when there is one
 * and otherwise calls the generator. Return resets the item with the optional action and queues it
 * again, so any caller still holding a returned object shares it with the next Get. A negative
 * limit means the queue is unbounded.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElveNo
{
    public class AObjectPool<T> where T : class
    {
        private readonly Func<T> _objectGenerator;
        private readonly Action<T> _onReturnAction;
        public readonly int ObjectLimit;
        private readonly Queue<T> _objects = new Queue<T>();

        /// <summary>
        /// The generator is required, and a null one throws ArgumentException; the return action is
        /// optional.
        /// </summary>
        public AObjectPool(Func<T> objectGenerator, Action<T> onReturnAction = null, int objectLimit = -1, int initialPoolSize = 0)
        {
            this.ObjectLimit = objectLimit;
            if (objectGenerator != null)
            {
                this._objectGenerator = objectGenerator;
            }
            else
            {
                throw new ArgumentException("AObjectPool requires an object generator delegate");
            }
            if (onReturnAction != null)
            {
                this._onReturnAction = onReturnAction;
            }
            for (int i = 0; i < initialPoolSize; i++)
            {
                // Pre-filling stops at the limit: with a limit of 5 and an initial size of 8, five
                // objects are queued.
                if (this.ObjectLimit < 0 || i < this.ObjectLimit)
                {
                    _objects.Enqueue(this._objectGenerator.Invoke());
                }
            }
        }

        public T Get()
        {
            if (_objects.Count > 0)
            {
                return _objects.Dequeue();
            }
            // An empty queue never makes Get fail. ObjectLimit caps only how many objects wait in
            // the queue, not how many exist.
            return this._objectGenerator.Invoke();
        }

        public void Return(T item)
        {
            if (item == null)
            {
                return;
            }
            // When the queue is full, the item is dropped without running the reset action.
            if (this.ObjectLimit < 0 || _objects.Count < this.ObjectLimit)
            {
                this._onReturnAction?.Invoke(item);
                _objects.Enqueue(item);
            }
        }
    }

    /// <summary>
    /// Unbounded shared pools. Each clears its collection on return, so every Get hands back an
    /// empty list or dictionary.
    /// </summary>
    public class AObjectPoolManager
    {
        public static AObjectPool<List<AEntity>> EntityListPool = new AObjectPool<List<AEntity>>(
            objectGenerator: () => { return new List<AEntity>(); },
            onReturnAction: (x) => { x.Clear(); }
        );

        public static AObjectPool<List<ALocation>> LocationListPool = new AObjectPool<List<ALocation>>(
                objectGenerator: () => { return new List<ALocation>(); },
            onReturnAction: (x) => { x.Clear(); }
        );

        public static AObjectPool<List<AEntityCharacter>> EntityCharacterListPool = new AObjectPool<List<AEntityCharacter>>(
                objectGenerator: () => { return new List<AEntityCharacter>(); },
            onReturnAction: (x) => { x.Clear(); }
        );

        public static AObjectPool<Dictionary<string, int>> StringIntDictPool = new AObjectPool<Dictionary<string, int>>(
            objectGenerator: () => { return new Dictionary<string, int>(); },
            onReturnAction: (x) => { x.Clear(); }
          );

        public static AObjectPool<Dictionary<string, string>> StringStringDictPool = new AObjectPool<Dictionary<string, string>>(
            objectGenerator: () => { return new Dictionary<string, string>(); },
            onReturnAction: (x) => { x.Clear(); }
          );

        public static AObjectPool<Dictionary<ATileCoord, AEntity>> TileCoordEntityDictPool = new AObjectPool<Dictionary<ATileCoord, AEntity>>(
            objectGenerator: () => { return new Dictionary<ATileCoord, AEntity>(); },
            onReturnAction: (x) => { x.Clear(); }
          );
    }
}
