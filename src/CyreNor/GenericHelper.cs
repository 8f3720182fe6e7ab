using System.Collections.Generic;
using UnityEngine;

namespace CyreNor
{
    public static class GenericHelper
    {
        /// <summary>
        /// Destroys the game object of every element and leaves the list empty.
        /// </summary>
        public static void ListKiller<T>(ref List<T> list) where T : Component
        {
            if (list == null)
            {
                list = new List<T>();
                return;
            }

            foreach (T item in list)
            {
                if (item != null)
                {
                    Object.Destroy(item.gameObject);
                }
            }
            list.Clear();
        }
    }
}
