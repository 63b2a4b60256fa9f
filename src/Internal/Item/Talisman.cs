/*
 * Item that carries a talisman effect and saves it as that effect's id under "talisman", restoring
 * it through TalismanManifest. Deserializing starts from the base Item, which returns the manifest
 * entry for the stored item id, and loads onto a copy of it, so that entry must be a Talisman item or
 * GetComponent yields null.
 */
using Newtonsoft.Json.Linq;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Internal.Item
{
    public class Talisman : Core.ItemManagement.Item
    {
        public global::Regret.Core.EffectManagement.Talisman talisman;

        private void Start()
        {
        }

        public override JObject OnSerialize()
        {
            JObject ret = base.OnSerialize();
            ret.Add("talisman", talisman.id);
            return ret;
        }

        public override Core.ItemManagement.Item OnDeserialize(JObject serialized)
        {
            var ret = Instantiate(base.OnDeserialize(serialized).gameObject).GetComponent<Talisman>();
            ret.talisman = TalismanManifest.instance.Get(serialized.Value<uint>("talisman"));
            return ret;
        }

        public override void HandleUse(CharacterData characterData)
        {
            base.HandleUse(characterData);
        }
    }
}
