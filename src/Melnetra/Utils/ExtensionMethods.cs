using System;
using UnityEngine;

namespace Melnetra.Utils
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Destroys the game objects of all children of the transform
        /// </summary>
        /// <param name="transform"></param>
        /// <returns>The same transform</returns>
        public static Transform DestroyChildren(this Transform transform)
        {
            // Destroy is deferred to the end of the frame, so iterating while destroying works,
            // and the children remain until then.
            foreach (Transform child in transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }

            return transform;
        }
    }
}
