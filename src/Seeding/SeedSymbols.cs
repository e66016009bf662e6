/*
 * Asset that holds the list of sprites named seedSymbols.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seeding
{
    public class SeedSymbols : ScriptableObject
    {
        public List<Sprite> seedSymbols;
    }
}
