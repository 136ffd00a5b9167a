/*
 * Editor asset listing furniture prefabs; the lookup returns the first prefab whose category and
 * level both match, or null if none does.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Grammarian.Gameplay
{
    public class FurnitureAssets : ScriptableObject
    {
        public List<Furniture> furnitures;

        public Furniture GetFurniture(Furniture.Category category, int level)
        {
            return furnitures.Find(x => x.category == category && x.level == level);
        }
    }
}
