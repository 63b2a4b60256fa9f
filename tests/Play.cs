using System;
using System.Threading;
using Example;
using Regret.Core.Data;
using Regret.Core.ItemManagement;
using Regret.Internal.Item;
using UnityEngine;

// One world: the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Builds the example's scene for each test and plays it as a player would, line by line.
    public abstract class Play : IDisposable
    {
        // The tests themselves run on pool threads; the awaited work needs free ones at once, as in the game.
        static Play() => ThreadPool.SetMinThreads(8, 8);

        protected Play() => Game.Build();

        // Lets awaited work come back before the next test clears the world: work that waits for an update
        // loop that never comes again would hold a pool thread for good.
        public void Dispose()
        {
            for (var i = 0; i < 10; i++)
                Game.Frame();
        }

        protected static void Run(params string[] lines)
        {
            foreach (var line in lines)
                Game.Input(line);
        }

        // Runs frames until done holds, at most the given number; awaited work comes back on a later frame.
        protected static bool Until(Func<bool> done, int frames = 50)
        {
            for (var i = 0; !done(); i++)
            {
                if (i == frames)
                    return false;
                Game.Frame();
            }
            return true;
        }

        protected static T Of<T>(string name) => GameObject.Find(name).GetComponent<T>();

        protected static float Float(string parameter) => Of<Animator>("Player").GetFloat(parameter);

        protected static float Health(string name) => Health(Of<CharacterData>(name));

        protected static float Health(CharacterData data) => (float)data.persistentData.Rows[0]["Health"];

        // A fresh copy of the manifest's sword, in the player's hand.
        protected static Weapon Equip()
        {
            var inventory = Of<Inventory>("Player");
            inventory.GetItem(1);
            var sword = (Weapon)inventory.items[^1];
            inventory.PutInHand(sword);
            return sword;
        }

        protected static float Heading(string name) => GameObject.Find(name).transform.rotation.eulerAngles.y;
    }
}
