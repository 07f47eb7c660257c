using System.Collections.Concurrent;
using System.Collections.Generic;
using OpenTK;
using Newtonsoft.Json;
using System.Security.Cryptography;
using NGraphics;
using OpenTK.Graphics.ES20;
using static GLWorldView.WorldEngine;
using NGraphicsExt;
using Java.Lang;

namespace GLWorldView
{
    public class VisibleTile
    {
        public bool isLoaded = false;
        public bool isReplacementLoaded = false;
        public float finalDeltaX;
        public float finalDeltaY;
        public float finalScaling;
        public float localDeltaX;
        public float localDeltaY;
        public LoadedTileBuffer buffer = null;
        public TileDescription tileName;
        public bool isNotLoadable = false;
        public bool isSecondTry = false;

        public void Clean()
        {
            if (buffer != null)
            {
                lock (Instance.AvailableBuffers)
                {
                    if (Instance.InternalBuffers.TryGetValue(buffer.indexInMainBuffer, out var b))
                    {
                        if (b == buffer)
                        {
                            Instance.InternalBuffers.Remove(buffer.indexInMainBuffer);
                            Instance.AvailableBuffers.Enqueue(buffer.indexInMainBuffer);
                        }
                    }
                }
            }

            if (buffer != null && buffer.openGLBuffer != -1)
            {
                lock (Instance.AvailableOpenGlBuffers)
                {
                    Instance.AvailableOpenGlBuffers.Enqueue(buffer.openGLBuffer);
                }
            }

            buffer = null;
            localDeltaX = -1;
            finalDeltaX = -1;
            localDeltaY = 0;
            finalDeltaY = 0;
            finalScaling = 1;
            isLoaded = false;
            isReplacementLoaded = false;
            isNotLoadable = false;
            isSecondTry = false;
        }

        public void Invalidate()
        {
            Clean();
        }
    }
}
