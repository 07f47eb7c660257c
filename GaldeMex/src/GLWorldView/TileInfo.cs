/*
 * Tracks loaded tile data and provides fixed-capacity caches that reuse their slots.
 * LoadedTileBuffer holds a slot in the engine's main buffer and, on demand, an OpenGL buffer id;
 * VisibleTile references it through a counted property, and when the count reaches zero both are
 * returned to the engine's free queues. ForgettingDictionary and ForgettingList are rings that,
 * for each new key, overwrite the next slot whose current key the caller's isDeletable callback
 * lets go, skipping those it refuses. TileRotation and TileGeometry are plain data holders with
 * empty Dispose methods.
 */
using System;
using System.Linq;

namespace GLWorldView
{
    class LoadedTileBuffer
    {
        public TileDescription tileName;
        public bool isLoading;
        private int _refCount;

        public LoadedTileBuffer()
        {
            
        }

        /// <summary>
        /// Setting exactly zero unloads immediately, before the value is stored; other values only
        /// update the count.
        /// </summary>
        public int refCount
        {
            get { return _refCount; }
            set
            {
                if (value == 0)
                {
                    Unload();
                }
                _refCount = value;
            }
        }

        public int openGLBuffer = -1;
        public int indexInMainBuffer = -1;

        /// <summary>
        /// Releases the OpenGL id first, then queues the main-buffer index as free and drops it
        /// from InternalBuffers under the AvailableBuffers lock; resetting to -1 makes a second
        /// call do nothing.
        /// </summary>
        public void Unload()
        {
            UnloadOpenGL();
            if (indexInMainBuffer != -1)
            {
                lock (WorldEngine.Instance.AvailableBuffers)
                {
                    WorldEngine.Instance.AvailableBuffers.Enqueue(indexInMainBuffer);
                    WorldEngine.Instance.InternalBuffers.Remove(indexInMainBuffer);
                    indexInMainBuffer = -1;
                }

            }
        }

        private static Random rand = new Random();
        /// <summary>
        /// Returns the id already held or takes a free one. When none is free, random holders are
        /// made to give up theirs until one is, losing only the OpenGL id, not their main-buffer
        /// slot. UnloadOpenGL locks the same object again, which C# allows on the same thread.
        /// </summary>
        public int AssignOpenGLID()
        {
            if (openGLBuffer == -1)
            {
                lock (WorldEngine.Instance.OpenGlBuffers)
                {
                    while (WorldEngine.Instance.AvailableOpenGlBuffers.Count == 0)
                    {
                        var key = WorldEngine.Instance.OpenGlBuffers.Keys.ElementAt(rand.Next() % WorldEngine.Instance.OpenGlBuffers.Count);
                        WorldEngine.Instance.OpenGlBuffers[key].UnloadOpenGL();
                    }


                    openGLBuffer = WorldEngine.Instance.AvailableOpenGlBuffers.Dequeue();
                    WorldEngine.Instance.OpenGlBuffers.Add(openGLBuffer, this);
                }
            }

            return openGLBuffer;
        }

        public void UnloadOpenGL()
        {
            // The id leaves the map before it is queued, so it is never both assigned and free; -1
            // marks that none is held.
            if (openGLBuffer != -1)
            {
                lock (WorldEngine.Instance.OpenGlBuffers)
                {
                    WorldEngine.Instance.OpenGlBuffers.Remove(openGLBuffer);
                    WorldEngine.Instance.AvailableOpenGlBuffers.Enqueue(openGLBuffer);
                    openGLBuffer = -1;
                }
            }
        }

    }

    /// <summary>
    /// Per-tile drawing state: load flags, offsets, scaling and a shared LoadedTileBuffer whose
    /// reference count the buffer property keeps in step.
    /// </summary>
    class VisibleTile:IDisposable
    {
        public bool isLoaded;
        public bool isNotLoadable;
        public bool isReplacementLoaded;
        public bool isSecondTry;

        private LoadedTileBuffer _buffer = null;
        public LoadedTileBuffer buffer
        {
            get
            {
                return _buffer;

            }
            // Reassigning the same buffer does nothing; switching releases the old reference,
            // which may unload it at zero, and adds one to the new.
            set
            {
                if (value!=_buffer)
                {
                    if (_buffer != null)
                    {
                        _buffer.refCount--;
                    }
                    if (value != null)
                    {
                        value.refCount++;
                    }

                    _buffer = value;
                }
            }
        }

        public float localDeltaX;
        public float localDeltaY;

        public float finalDeltaX;
        public float finalDeltaY;
        public float finalScaling;
        public TileDescription tileName;

        public void Dispose()
        {
            Clean();
        }

        /// <summary>
        /// Resets every flag and offset, and setting buffer to null releases this tile's reference;
        /// Clean does the same.
        /// </summary>
        public void Invalidate()
        {
            isLoaded = false;
            isNotLoadable = false;
            isSecondTry = false;
            isReplacementLoaded = false;
            buffer = null;
            localDeltaX = 0;
            localDeltaY = 0;
            finalDeltaX = 0;
            finalDeltaY = 0;
            finalScaling = 0;
        }

        public void Clean()
        {
            isLoaded = false;
            isNotLoadable = false;
            isSecondTry = false;
            isReplacementLoaded = false;
            buffer = null;
            localDeltaX = 0;
            localDeltaY = 0;
            finalDeltaX = 0;
            finalDeltaY = 0;
            finalScaling = 0;
        }
    }

    /// <summary>
    /// Maps keys to a fixed pool of Data objects created up front, one per slot, handing out slots
    /// in ring order. A slot's object is reused as is for its next key, so callers of Create get
    /// back whatever state the evicted entry left.
    /// </summary>
    public class ForgettingDictionary<Key, Data>
        where Data : class, new()
    {
        private Func<Key, int, bool> isDeletable;

        public ForgettingDictionary(Func<Key, int, bool> inIsDeletable, int inCapacity)
        {
            isDeletable = inIsDeletable;
            capacity = inCapacity;

            data = new Data[inCapacity];
            valid = new bool[inCapacity];
            indexes = new System.Collections.Concurrent.ConcurrentDictionary<Key, int>();
            keys = new Key[inCapacity];

            for (var i = 0; i < capacity; i++)
            {
                valid[i] = false;
            }

            for (var i = 0; i < capacity; i++)
            {
                data[i] = new Data();
            }
        }

        public System.Collections.Generic.IEnumerable<Key> GetKeys()
        {
            return indexes.Keys;
        }

        /// <summary>
        /// An unknown key yields null, which the class constraint on Data makes possible.
        /// </summary>
        public Data Get(Key key)
        {
            int val = 0;
            if (indexes.TryGetValue(key, out val))
            {
                return data[val];
            }

            return null;
        }

        private int capacity;
        private volatile int currentIndex;
        private Data[] data;

        System.Collections.Concurrent.ConcurrentDictionary<Key,int> indexes;
        private bool[] valid;
        private Key[] keys;

        public Data this[Key key]
        {
            get
            {
                return Get(key);
            }
        }

        public Data Create(Key key)
        {
            lock (indexes)
            {
                var toReturn = Get(key);
                if (toReturn != null)
                {
                    return toReturn;
                }

                count -= capacity;
                if (count < 0) count = 0;
                // Skips occupied slots the callback refuses. Its second argument is
                // count/capacity, the number of full laps: count rises per skipped slot and
                // carries over between calls, less one capacity at the start. Example: capacity
                // 100 and count 250 after the last search; this one starts at 150, so the first
                // slots report lap 1.
                while (valid[currentIndex] && !isDeletable(keys[currentIndex], count / capacity))
                {
                    currentIndex = (currentIndex + 1) % capacity;
                    count++;
                }

                // An evicted slot's key is dropped and its object disposed if IDisposable before
                // being handed out again; a stored index that differs from this slot throws.
                if (valid[currentIndex])
                {
                    int removedIndex = 0;
                    if (indexes.TryRemove(keys[currentIndex], out removedIndex))
                    {
                        if (data[currentIndex] is IDisposable)
                        {
                            ((IDisposable) data[currentIndex]).Dispose();
                        }
                        if (removedIndex != currentIndex)
                        {
                            throw new Exception("That was bad...");
                        }
                        
                    }
                
            
                }
                else
                {
                    valid[currentIndex] = true;
                }
            
            
                var toRet= data[currentIndex];

                // currentIndex moves past the slot only after the key is stored, so the next
                // Create starts at the following slot.
                if (indexes.TryAdd(key, currentIndex))
                {
                    keys[currentIndex] = key;
                    currentIndex = (currentIndex + 1) % capacity;
                }else
                    throw new Exception("That was bad too...");


                return toRet;

            }
        }
        private int count = 0;
    }

    /// <summary>
    /// Dispose does nothing, so a ForgettingDictionary evicting one releases nothing.
    /// </summary>
    public class TileRotation : IDisposable
    {
        public OpenTK.Matrix4 data;

        public void Dispose()
        {
        }
    }

    public class TileGeometry : IDisposable
    {
        public float[] data;
        public int actualSize;

        public void Dispose()
        {
        }
    }


    /// <summary>
    /// Ring of keys without data, with the same overwrite rule as ForgettingDictionary but a
    /// callback that sees only the key; Count is the number of occupied slots.
    /// </summary>
    public class ForgettingList <Key>
    {
        public int capacity;
        private int currentIndex;
        private Func<Key, bool> isDeletable;
        public int Count = 0;

        object listLock = new object();

        System.Collections.Generic.Dictionary<Key, int> indexes;
        private bool[] valid;
        private Key[] keys;
        public ForgettingList(Func<Key, bool> inIsDeletable, int inCapacity)
        {
            isDeletable = inIsDeletable;
            capacity = inCapacity;

            valid = new bool[inCapacity];
            indexes = new System.Collections.Generic.Dictionary<Key, int>();
            keys = new Key[inCapacity];

            for (var i = 0; i < capacity; i++)
            {
                valid[i] = false;
            }
        }

        /// <summary>
        /// Walks backwards from the slot before currentIndex to the nearest occupied one. Example:
        /// capacity 4, currentIndex 2, slot 1 deleted: slot 0's key is returned.
        /// </summary>
        public Key Top()
        {
            lock (listLock)
            {
                var k = (currentIndex + capacity - 1) % capacity;
                while (valid[k] == false)
                {
                    k = (k + capacity - 1) % capacity;
                }

                return keys[k];
            }
        }

        /// <summary>
        /// Removes and returns that key, so keys come out newest first; Top and Delete re-enter
        /// listLock on the same thread.
        /// </summary>
        public Key Dequeue()
        {
            lock (listLock)
            {
                var toret = Top();
                Delete(toret);
                return toret;
            }
        }

        public bool IsInList(Key key)
        {
            return indexes.ContainsKey(key);

        }

        /// <summary>
        /// An absent key makes the indexer throw and the catch turns that into a no-op; Count is
        /// reread from the index map.
        /// </summary>
        public void Delete(Key key)
        {
            try
            {
                lock (listLock)
                {
                    var loc = indexes[key];
                    indexes.Remove(key);
                    valid[loc] = false;
                    Count = indexes.Count;
                }
            }
            catch
            {
                
            }
        }


        public void Add(Key key)
        {
            lock (listLock)
            {
                if (IsInList(key))
                {
                    return;
                }

                int skipped = 0;
                // Duplicates are ignored. The search gives up silently after more than capacity-2
                // skips, e.g. at capacity 10 the ninth refused slot ends it unadded, leaving
                // currentIndex where it stopped.
                while (valid[currentIndex] && !isDeletable(keys[currentIndex]))
                {
                    currentIndex = (currentIndex + 1) % capacity;
                    skipped++;
                    if (skipped > capacity - 2)
                    {
                        //Unable to add :(
                        return;
                    }
                }

                // Overwriting a live slot drops its old key and keeps Count; filling an empty slot
                // adds one.
                if (valid[currentIndex])
                {
                    //we need to invalidate this shizz
                    indexes.Remove(keys[currentIndex]);
                }
                else
                {
                    valid[currentIndex] = true;
                    Count++;
                }


                indexes.Add(key, currentIndex);
                keys[currentIndex] = key;

                currentIndex = (currentIndex + 1) % capacity;
            }

        }
    }
}
