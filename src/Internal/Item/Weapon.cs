/*
 * Weapon item with talisman slots. Each slot holds a talisman item and an angle; together the
 * filled slots yield one combined talisman. UpdateData feeds the weapon's attack, every slotted
 * effect and that combined effect into the character's data tables. Saving writes the talisman
 * item ids per slot, and loading resolves them through ItemManifest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Regret.Core.EffectManagement;
using UnityEngine;


namespace Regret.Internal.Item
{
    public class Weapon : global::Regret.Core.ItemManagement.Item
    {
        [Serializable]
        public struct Slot
        {
            public Talisman talisman;
            public uint interactAngle;
        }

        public float attack;
        public Slot[] slots;

        public Regret.Core.EffectManagement.Talisman InterferedTalisman
        {
            get
            {
                // Folds the filled slots into one key in slot order: add id times (angle + 1),
                // then multiply by bas modulo mod; no filled slot leaves it at 0. With bas 31 and
                // mod 1000, slots (id 2, angle 0) then (id 5, angle 1) give 2, 62, 72, 232, and
                // talisman 232 is looked up; swapping the slots gives 672 instead.
                uint key = 0;
                foreach (var slot in slots)
                {
                    if (slot.talisman)
                    {
                        key += slot.talisman.talisman.id * (slot.interactAngle + 1);
                        key = key * TalismanManifest.instance.bas % TalismanManifest.instance.mod;
                    }
                }

                return TalismanManifest.instance.Get(key);
            }
        }

        public void UpdateData(DataTable data, DataTable builtinData,
                               Regret.Core.EffectManagement.Talisman.CallTime callTime)
        {
            if (callTime == Regret.Core.EffectManagement.Talisman.CallTime.Normal)
            {
                data.Rows[0]["Attack"] = (float)data.Rows[0]["Attack"] + attack;
            }

            // Scratch table with one empty row, shared by every talisman call in this pass and
            // disposed afterwards.
            DataTable tmp = new DataTable("TEMP");
            tmp.Rows.Add();
            foreach (var slot in slots)
            {
                if (slot.talisman && slot.talisman.talisman.usage != Regret.Core.EffectManagement.Talisman.Usage.Poison)
                {
                    slot.talisman.talisman.UpdateData(data, builtinData, tmp, callTime);
                }
            }

            // Each access recomputes the key and repeats the manifest lookup.
            if (InterferedTalisman && InterferedTalisman.usage != Regret.Core.EffectManagement.Talisman.Usage.Poison)
            {
                InterferedTalisman.UpdateData(data, builtinData, tmp, callTime);
            }

            tmp.Dispose();
        }

        public override JObject OnSerialize()
        {
            JObject ret = base.OnSerialize();
            JArray slots = new JArray();
            foreach (var slot in this.slots)
            {
                // An empty slot writes a null talisman id.
                slots.Add(new JObject
                {
                    { "talisman", slot.talisman?.id }, { "interactAngle", slot.interactAngle }
                });
            }

            ret.Add("slots", slots);
            return ret;
        }

        public override Core.ItemManagement.Item OnDeserialize(JObject serialized)
        {
            var ret = Instantiate(base.OnDeserialize(serialized).gameObject).GetComponent<Weapon>();
            var slots = serialized.Value<JArray>("slots");
            List<Slot> tmp = new List<Slot>();
            foreach (JObject slot in slots)
            {
                tmp.Add(new Slot()
                    {
                        talisman = slot.Value<uint?>("talisman") is uint id
                            ? Core.ItemManagement.ItemManifest.instance.Get(id) as Talisman : null,
                        interactAngle = slot.Value<uint>("interactAngle")
                    });
            }

            ret.slots = tmp.ToArray();
            return ret;
        }
    }
}
