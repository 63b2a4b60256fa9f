/*
 * Covers the merchant's store in two ways: through the player, by looking at the merchant,
 * picking, selecting and buying on the store screen, and by calling StoreAsset's Clone, GetSales,
 * Sell and CheckState directly. Both tests rely on the player starting with 10000 money and an
 * empty inventory, and on the herb costing 100.
 */
using System.Collections.Generic;
using System.Linq;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using Regret.Core.Store;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StoreTests : Play
    {
        [Fact]
        public void Talking_to_the_merchant_opens_its_store_to_buy_what_the_player_can_pay_for()
        {
            var player = Of<PlayerController>("Player");
            var merchant = Of<StoreNPCController>("Merchant");
            var screen = player.storeUI;
            // The rotation is reset so the merchant's turn toward the player shows: after talking,
            // the merchant faces about 270 degrees.
            merchant.transform.rotation = Quaternion.identity;
            Run("look 90 0", "wait 10");
            Assert.Equal("Merchant", player.inspectionLabel.text);
            Run("OnPick 1", "wait 2", "OnPick 0", "wait 20");
            Assert.True(screen.gameObject.activeSelf);
            Assert.True(Cursor.visible);
            Assert.InRange(Heading("Merchant"), 269, 271);
            var sales = merchant.storeAsset.sales;
            // The screen's rows must list the sales' labels in the same order.
            Assert.Equal(sales.Select(s => s.item.label), screen.items.Select(t => t.label.text));

            var herb = sales.FindIndex(s => s.item.label == "Herb");
            // Select takes a 1-based row, hence the +1; the screen then shows the herb with 2 left
            // at a price of 100.
            Run($"select {herb + 1}");
            Assert.Equal(("Herb", "It smells of rain.", "剩余可购买:2", "价格:100"),
                         (screen.label.text, screen.desription.text, screen.count.text, screen.price.text));
            Run("OnBuy");
            Assert.Equal(1, sales[herb].count);
            Assert.Equal(9900L, player.characterData.builtinData.Rows[0]["Money"]);
            Assert.Equal("Herb", player.inventory.items.Single().label);
            var count = sales.Count;
            // The second herb empties its count, and after one frame the sold-out good leaves both
            // the sales and the screen's active rows.
            Run("OnBuy", "wait 1");
            Assert.Equal(count - 1, sales.Count);
            Assert.Equal(count - 1, screen.items.Count(t => t.gameObject.activeSelf));

            // This good is priced above the 9800 left, so the buy is refused and the count, the
            // money and the two items stay as they were.
            var dear = sales.FindIndex(s => s.price > 10000);
            Run($"select {dear + 1}", "OnBuy");
            Assert.Equal(1, sales[dear].count);
            Assert.Equal(9800L, player.characterData.builtinData.Rows[0]["Money"]);
            Assert.Equal(2, player.inventory.items.Count);

            Run("CloseStore");
            Assert.False(screen.gameObject.activeSelf);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void Store_rules()
        {
            var asset = Resources.Load<GameObject>("Merchant").GetComponent<StoreNPCController>().storeAsset;
            asset.sales = new List<StoreAsset.Good>();
            // The clone comes back with no sales, and with goods equal in item, count and price
            // that share no object with the asset's goods.
            var store = (StoreAsset)asset.Clone();
            Assert.Null(store.sales);
            Assert.Equal(asset.goods.Select(g => (g.item, g.count, g.price)), store.goods.Select(g => (g.item, g.count, g.price)));
            Assert.Empty(store.goods.Intersect(asset.goods));

            store.GetSales(6);
            Assert.Equal(6, store.sales.Distinct().Count());
            Assert.Empty(store.sales.Intersect(store.goods));

            // Clones of every good are put on sale, so both the herb and a good dearer than 10000
            // are available.
            store.sales = store.goods.Select(g => (StoreAsset.Good)g.Clone()).ToList();
            var player = Of<PlayerController>("Player");
            var money = player.characterData.builtinData.Rows[0];
            var herb = store.sales.First(s => s.item.label == "Herb");
            herb.count = 1;
            // With a count of 1, only the first sale goes through: money falls from 10000 to 9900
            // and one item arrives.
            store.Sell(herb, player);
            store.Sell(herb, player);
            Assert.Equal((0, 9900L), (herb.count, money["Money"]));
            Assert.Single(player.inventory.items);
            var dear = store.sales.First(s => s.price > 10000);
            store.Sell(dear, player);
            Assert.Equal((1, 9900L), (dear.count, money["Money"]));
            Assert.Equal(asset.goods.Select(g => g.count), store.goods.Select(g => g.count));

            // CheckState drops the sold-out herb and keeps the unsold dear good.
            store.CheckState();
            Assert.DoesNotContain(herb, store.sales);
            Assert.Contains(dear, store.sales);
        }
    }
}
