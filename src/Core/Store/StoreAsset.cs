/*
 * Store asset with a fixed catalogue of goods and a current list of sales. GetSales draws sales at
 * random from the catalogue, Sell trades the character's Money for one unit and an inventory item,
 * and CheckState removes entries that reached zero stock.
 */
using System;
using System.Collections.Generic;
using Regret.Core.Controller;
using Regret.Core.ItemManagement;
using UnityEngine;

namespace Regret.Core.Store
{
    [CreateAssetMenu(menuName = "Store Asset")]
    public class StoreAsset : ScriptableObject, ICloneable
    {
        [Serializable]
        public class Good : ICloneable
        {
            public Item item;
            public int count;
            public long price;

            /// <summary>
            /// Copies count and price, while item still points to the same Item.
            /// </summary>
            public object Clone()
            {
                return new Good()
                {
                    item = this.item,
                    count = this.count,
                    price = this.price
                };
            }
        }

        public List<Good> goods;
        public List<Good> sales;

        public void Sell(int index, BasicController controller)
        {
            Sell(sales[index], controller);
        }

        public void Sell(Good good, BasicController controller)
        {
            // Money is read with an unboxing cast, so the cell must hold a long.
            if (good.count > 0 && (long)controller.characterData.builtinData.Rows[0]["Money"] >= good.price)
            {
                controller.characterData.builtinData.Rows[0]["Money"] = (long)controller.characterData.builtinData.Rows[0]["Money"] - good.price;
                good.count--;
                controller.inventory.GetItem(good.item.id);
            }
        }

        public void CheckState()
        {
            Queue<Good> remain = new Queue<Good>();
            foreach (var good in sales)
            {
                // Collected first and removed afterwards because a List cannot change while
                // foreach walks it.
                if (good.count == 0)
                {
                    remain.Enqueue(good);
                }
            }

            while (remain.Count > 0)
            {
                sales.Remove(remain.Dequeue());
            }
        }

        public object Clone()
        {
            // Only the catalogue is copied; sales is not carried over to the clone.
            var clone = CreateInstance<StoreAsset>();
            List<Good> goods = new List<Good>();
            foreach (Good good in this.goods)
            {
                goods.Add(good.Clone() as Good);
            }
            clone.goods = goods;
            return clone;
        }

        public void GetSales(int count)
        {
            sales = new List<Good>();
            for (int i = 0; i < count; i++)
            {
                // Draws with repetition, and each draw is a separate clone, so one catalogue good
                // may appear twice with separate stock and selling never changes goods.
                sales.Add(goods[UnityEngine.Random.Range(0, goods.Count)].Clone() as Good);
            }
        }
    }
}
