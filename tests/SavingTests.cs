/*
 * Round-trips items through OnSerialize and OnDeserialize: a weapon with one filled and one empty
 * slot, a talisman item, and a plain item that saves only its id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Internal.Item;
using Xunit;
using TalismanItem = Regret.Internal.Item.Talisman;

namespace Tests
{
    public class SavingTests : Play
    {
        /// <summary>
        /// Parsing the serialized text back gives a JObject that can be indexed the way a loaded
        /// save would be.
        /// </summary>
        static JObject Saved(Item item) => JObject.Parse(item.OnSerialize().ToString());

        [Fact]
        public void A_weapon_saves_its_slots_and_loads_them_empty_ones_included()
        {
            var sword = (Weapon)ItemManifest.instance.Get(1);
            var charm = (TalismanItem)ItemManifest.instance.Get(3);
            sword.slots = new[] { new Weapon.Slot { talisman = charm, interactAngle = 2 }, new Weapon.Slot() };
            var saved = Saved(sword);
            Assert.Equal(JTokenType.Null, saved["slots"][1]["talisman"].Type);

            // The slots are cleared first, so any slots on the result can only come from the saved
            // JSON.
            sword.slots = null;
            var loaded = (Weapon)sword.OnDeserialize(saved);
            // Loaded onto a copy: the manifest's own sword keeps its slots.
            Assert.Null(sword.slots);
            Assert.Equal((charm, 2u), (loaded.slots[0].talisman, loaded.slots[0].interactAngle));
            Assert.Null(loaded.slots[1].talisman);
        }

        [Fact]
        public void A_talisman_item_saves_its_talisman_and_a_plain_item_its_id()
        {
            var charm = (TalismanItem)ItemManifest.instance.Get(3);
            var saved = Saved(charm);
            // The load yields the manifest's talisman 2 by reference, while the cleared original
            // stays null.
            charm.talisman = null;
            Assert.Same(TalismanManifest.instance.Get(2), ((TalismanItem)charm.OnDeserialize(saved)).talisman);
            Assert.Null(charm.talisman);

            var herb = ItemManifest.instance.Get(2);
            Assert.Equal("{\"id\":2}", herb.OnSerialize().ToString(Formatting.None));
            // A plain item loads back as the very same instance.
            Assert.Same(herb, herb.OnDeserialize(Saved(herb)));
        }
    }
}
