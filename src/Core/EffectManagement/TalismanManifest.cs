/*
 * An asset listing all talismans, loaded from Resources on each access to instance. Get returns
 * the first talisman with a matching id, or null when none matches.
 */
using System.Collections.Generic;
using Regret.Core.Data;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Talisman Manifest")]
    public class TalismanManifest : ScriptableObject
    {
        public static TalismanManifest instance => Resources.Load<TalismanManifest>("Talisman Manifest");


        public List<Talisman> talismans;
        
        public uint mod = 233, bas = 107;
        

        public Talisman Get(uint id) => talismans.Find((i) => i.id == id);
    }
}
