using System;
using Example;
using Regret.Core.Data;
using UnityEngine;

// One world: the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Builds the example's scene for each test and plays it as a player would, line by line.
    public abstract class Play
    {
        protected Play() => Game.Build();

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

        protected static float Heading(string name) => GameObject.Find(name).transform.rotation.eulerAngles.y;
    }
}
