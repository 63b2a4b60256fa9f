// The host's part, which the Unity editor and player would do: authors in code the assets and the scene,
// runs the frames, feeds typed input to the player as its PlayerInput and buttons would, and prints the
// screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cinemachine;
using Regret.Core;
using Regret.Core.Controller;
using Regret.Core.Data;
using Regret.Core.EffectManagement;
using Regret.Core.ItemManagement;
using Regret.Core.SkillManagement;
using Regret.Core.Store;
using Regret.Internal.Item;
using Regret.Internal.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.UI;
using static System.FormattableString;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Talisman = Regret.Core.EffectManagement.Talisman;
using TalismanItem = Regret.Internal.Item.Talisman;

namespace Example
{
    /// <summary>
    /// Build must run once before Input, Frame or Screen. Frame needs the observer that Scene
    /// creates, and Input looks up the object named Player and the UI under it. yaw and pitch
    /// persist across calls: look sets them and each Frame reads them. animatorController is made
    /// in Assets and handed to every character that Character builds.
    /// </summary>
    public static class Game
    {
        // The camera's orbit around the player, which the mouse drives: yaw, and pitch (down is positive).
        static float yaw, pitch;
        static RuntimeAnimatorController animatorController;

        /// <summary>
        /// The order matters. Assets fills animatorController before Character uses it, and
        /// registers the manifests and prefabs. Scene then places the factories and the items it
        /// looks up by id. The closing Frame means the first printed screen already shows one
        /// stepped world.
        /// </summary>
        public static void Build()
        {
            World.Clear();
            // A fixed seed gives the same sequence of random draws on every build.
            Random.InitState(3);
            yaw = pitch = 0;
            Assets();
            Scene();
            Frame();
        }

        /// <summary>
        /// The camera is posed before World.Frame so that the frame sees where the player looks: at
        /// the followed transform raised by 1.6, the Head bone's height in Character, turned by
        /// pitch and yaw. With no Follow set, or a destroyed one (which tests false), the camera
        /// keeps its last pose.
        /// </summary>
        public static void Frame()
        {
            // This throws unless an object tagged Main Observer that carries a CinemachineFreeLook
            // exists, as Scene makes.
            var follow = GameObject.FindGameObjectWithTag("Main Observer").GetComponent<CinemachineFreeLook>().Follow;
            if (follow)
            {
                Camera.main.transform.position = follow.position + Vector3.up * 1.6f;
                Camera.main.transform.rotation = Quaternion.Euler(pitch, yaw, 0);
            }
            World.Frame();
        }

        // One input line, then one frame; false on quit.
        public static bool Input(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var player = GameObject.Find("Player");
            // Runs of spaces give no empty words, and a blank line gives none at all.
            // FirstOrDefault is then null, which no case matches (the string type pattern rejects
            // null), so only the closing frame runs.
            switch (words.FirstOrDefault())
            {
                case "quit":
                    return false;
                // wait 5 runs four frames here and the fifth at the end, five in all; wait 1 or
                // less runs only that last one. A missing or bad count throws
                // IndexOutOfRangeException or FormatException, which Program reports as not
                // understood.
                case "wait":
                    for (var i = int.Parse(words[1]); i > 1; i--)
                        Frame();
                    break;
                // look sets absolute angles in degrees, yaw first and pitch second, and they take
                // effect at the closing Frame below.
                case "look":
                    (yaw, pitch) = (Number(words[1]), Number(words[2]));
                    break;
                case "click":
                    // After trimming, Substring(5) drops the word click, so "click   Buy Now "
                    // passes "Buy Now" with its inner space kept.
                    World.Click(line.Trim().Substring(5).Trim());
                    break;
                case "select":
                    // GetComponentsInChildren skips inactive objects, so a StoreUI is found only
                    // while the store screen is shown, and its entries then take precedence over
                    // the inventory's.
                    var store = player.GetComponentsInChildren<StoreUI>().FirstOrDefault();
                    var inventory = player.GetComponentsInChildren<InventoryUI>().FirstOrDefault();
                    // select 2 picks the second entry because the index is 1-based, and select
                    // hand picks the inventory's hand toggle. A number past the end, or 0, gives
                    // null, which clears the selection. If the store's items list is null, the
                    // inventory's list is used.
                    var toggle = words[1] == "hand" ? inventory?.handItem
                        : (store?.items ?? inventory?.items)?.ElementAtOrDefault(int.Parse(words[1]) - 1);
                    EventSystem.current.SetSelectedGameObject(toggle?.gameObject);
                    break;
                case string method:
                    // An input action's callback with its value, or a button's call without one.
                    var args = words.Length == 1 ? new object[0] : new object[]
                    {
                        new InputAction.CallbackContext(words.Length == 2 ? Number(words[1]) : (object)new Vector2(Number(words[1]), Number(words[2])))
                    };
                    // GetMethod matches public methods by name and exact parameter types. A name
                    // with two numbers, as in Move 0 1, calls each active child component's
                    // Move(CallbackContext) with the Vector2 (0, 1) inside. A name alone calls a
                    // parameterless Move(), and a name that no component declares does nothing.
                    foreach (var c in player.GetComponentsInChildren<MonoBehaviour>())
                        c.GetType().GetMethod(method, args.Select(a => a.GetType()).ToArray())?.Invoke(c, args);
                    break;
            }
            // Every command except quit ends here with one frame, so each printed screen follows
            // at least one step.
            Frame();
            return true;
        }

        /// <summary>
        /// The invariant culture reads 0.5 as a half whatever the machine's decimal separator.
        /// </summary>
        static float Number(string word) => float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// There is one line per BasicController with position, heading, animator floats and, when
        /// persistentData is set, health and money. Then come the non-empty texts, the toggles, the
        /// sliders and the cursor state.
        /// </summary>
        public static string Screen()
        {
            var s = new StringBuilder(Invariant($"-- time {Time.time:F2}\n"));
            foreach (var c in Object.FindObjectsOfType<BasicController>())
            {
                var data = c.GetComponent<CharacterData>();
                // The heading is the yaw rounded to whole degrees and taken mod 360, so 359.6,
                // which rounds to 360, prints as 0.
                s.Append(Invariant($"{c.name} at {c.transform.position} heading {Math.Round(c.transform.rotation.eulerAngles.y) % 360}"));
                if (data.persistentData != null)
                    s.Append(Invariant($" health {data.persistentData.Rows[0]["Health"]:F1} money {data.builtinData.Rows[0]["Money"]}"));
                foreach (var p in new[] { "InX", "InY", "GroundDistance", "Jump", "attackTime" })
                    s.Append(Invariant($" {p} {c.GetComponent<Animator>().GetFloat(p):F2}"));
                s.AppendLine();
            }
            // Texts whose grandparent holds a Toggle are the labels that Toggle<T> builds at
            // Background/Text; they are left out here because the toggle lines below print them.
            foreach (var t in Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text) && !t.transform.parent.parent?.GetComponent<Toggle>()))
                s.AppendLine($"{t.name}: {t.text}");
            foreach (var t in Object.FindObjectsOfType<Toggle>())
                s.AppendLine($"[{(t.isOn ? "x" : " ")}] {t.name.Replace("(Clone)", "")}: {t.transform.Find("Background").Find("Text").GetComponent<Text>().text}");
            foreach (var slider in Object.FindObjectsOfType<Slider>())
                s.AppendLine(Invariant($"{slider.name}: {slider.value:F1} of {slider.maxValue:F1}"));
            return s.Append($"cursor {(Cursor.visible ? "shown" : "hidden")}, {Cursor.lockState}").ToString();
        }

        /// <summary>
        /// Every asset is built in code and registered under the path that Resources.Load would be
        /// asked for. The items are plain GameObjects that are never passed to World.Add.
        /// </summary>
        static void Assets()
        {
            animatorController = new RuntimeAnimatorController { name = "Character" };

            // fury adds 5 to Attack and guard adds 15 to Defense, both on Self. Only echo has a
            // condition, Health > 50, and a precomputed value: it computes Drain as Attack * 0.5,
            // then writes Health - Drain on enemies.
            var fury = Effect(2, "Fury", Talisman.Usage.Initiative, Talisman.CallTime.Normal, Talisman.EffectiveTarget.Self,
                              null, null, ("Attack", "Attack + 5"));
            var guard = Effect(5, "Guard", Talisman.Usage.Passive, Talisman.CallTime.BeforeBeingAttacked, Talisman.EffectiveTarget.Self,
                               null, null, ("Defense", "Defense + 15"));
            var echo = Effect(232, "Echo", Talisman.Usage.Conditional, Talisman.CallTime.BeforeAttack, Talisman.EffectiveTarget.Enemies,
                              "Health > 50", ("Drain", "Attack * 0.5"), ("Health", "Health - Drain"));
            var talismans = ScriptableObject.CreateInstance<TalismanManifest>();
            (talismans.bas, talismans.mod, talismans.talismans) = (31, 1000, new List<Talisman> { fury, guard, echo });
            Resources.Register("Talisman Manifest", talismans);

            // The sword is the only Weapon; the lines below give it attack 20, an offset, its own
            // swing clip and two slots holding the fury and guard charms.
            var sword = Item<Weapon>(1, "Sword", "A plain blade with two talisman slots.", new Vector3(0.1f, 0.1f, 1));
            var herb = Item<Item>(2, "Herb", "It smells of rain.", new Vector3(0.2f, 0.2f, 0.2f));
            var furyCharm = Item<TalismanItem>(3, "Fury Charm", "Carries the talisman Fury.", new Vector3(0.2f, 0.05f, 0.2f));
            var guardCharm = Item<TalismanItem>(4, "Guard Charm", "Carries the talisman Guard.", new Vector3(0.2f, 0.05f, 0.2f));
            (furyCharm.talisman, guardCharm.talisman) = (fury, guard);
            (sword.attack, sword.positionOffset, sword.attackActionOverride) = (20, new Vector3(0, 0, 0.5f), new AnimationClip { name = "Sword Swing" });
            sword.slots = new[]
            {
                new Weapon.Slot { talisman = furyCharm, interactAngle = 0 },
                new Weapon.Slot { talisman = guardCharm, interactAngle = 1 },
            };
            var items = ScriptableObject.CreateInstance<ItemManifest>();
            items.items = new List<Item> { sword, herb, furyCharm, guardCharm };
            Resources.Register("Item Manifest", items);

            var attack = ScriptableObject.CreateInstance<AttackManifest>();
            // Reading IIF as if-then-else, a hit costs Damage minus Defense when Damage is higher,
            // and 1 otherwise. With Attack 20 and RAND 1, Damage 20 against Defense 15 takes 5
            // Health, and against Defense 25 it takes 1.
            attack.precomputedExpressions[0] = new AttackManifest.ComputeExpression { name = "Damage", expression = "Attack * RAND" };
            attack.assignments[0] = new AttackManifest.Assignment("Health") { expression = "Health - IIF(Damage > Defense, Damage - Defense, 1)" };
            Resources.Register("Attack Manifest", attack);

            var store = ScriptableObject.CreateInstance<StoreAsset>();
            store.goods = new List<StoreAsset.Good>
            {
                new StoreAsset.Good { item = herb, count = 2, price = 100 },
                new StoreAsset.Good { item = furyCharm, count = 1, price = 2500 },
                new StoreAsset.Good { item = guardCharm, count = 1, price = 20000 },
            };
            var merchant = Character<StoreNPCController>("Merchant");
            (merchant.storeAsset, merchant.salesCount) = (store, 4);
            // As the timeline's signal at the end of the greeting would.
            merchant.gameObject.AddComponent<PlayableDirector>().played = d => d.GetComponent<StoreNPCController>().OpenStore();
            // The three character prefabs are registered under the same strings that Scene gives
            // its CharacterFactory objects as type.
            Resources.Register("Merchant", merchant.gameObject);
            Resources.Register("Enemy", Character<BasicController>("Enemy").gameObject);
            Resources.Register("Player", Player());
        }

        // A talisman asset; the precomputed value and the assignment are (name, expression).
        public static Talisman Effect(uint id, string label, Talisman.Usage usage, Talisman.CallTime callTime, Talisman.EffectiveTarget target,
                               string condition, (string, string)? precomputed, (string, string) assignment)
        {
            var t = ScriptableObject.CreateInstance<Talisman>();
            (t.id, t.label, t.name, t.usage, t.callTime, t.effectiveTarget, t.conditionExpression) = (id, label, label, usage, callTime, target, condition);
            // A null precomputed value matches no deconstruction, so precomputedExpressions is
            // left as the asset created it; only slot 0 of each array is written.
            if (precomputed is var (name, expression))
                t.precomputedExpressions[0] = new Talisman.ComputeExpression { name = name, expression = expression };
            t.assignments[0] = new Talisman.Assignment { targetAttribute = assignment.Item1, expression = assignment.Item2 };
            return t;
        }

        /// <summary>
        /// The item is a box-shaped GameObject that is never passed to World.Add, unlike Scene's
        /// objects, so it serves as the original that Scene copies with Instantiate.
        /// </summary>
        static T Item<T>(uint id, string label, string description, Vector3 size) where T : Item
        {
            var o = new GameObject(label);
            Box(o, size);
            var item = o.AddComponent<T>();
            (item.id, item.label, item.description) = (id, label, description);
            return item;
        }

        /// <summary>
        /// The 0.6 by 1.8 by 0.6 box has its bottom at the origin, so the character stands on its
        /// feet, and its Rigidbody lets Physics.Simulate drop it onto the ground.
        /// </summary>
        static T Character<T>(string name) where T : BasicController
        {
            var o = new GameObject(name);
            o.AddComponent<Animator>().runtimeAnimatorController = animatorController;
            o.AddComponent<Rigidbody>();
            Box(o, new Vector3(0.6f, 1.8f, 0.6f));
            var controller = o.AddComponent<T>();
            // Inventory is never added here. It has to come with T through RequireComponent, which
            // AddComponent follows, or this line throws.
            o.GetComponent<Inventory>().items = new List<Item>();
            // Player builds exactly three pose toggles to match these three poses.
            o.AddComponent<AttackPoseManager>().poses = new[] { "Slash", "Thrust", "Spin" }
                .Select(p => new AttackPoseManager.ActionPose { name = p, clip = new AnimationClip { name = p } }).ToList();
            // The hand slot sits 1 up, 0.3 to the side and 0.35 forward of the feet, in the
            // character's own space.
            controller.handSlot = Child("Hand", o, new Vector3(0.3f, 1, 0.35f)).transform;
            controller.root = Child("Armature", o);
            foreach (var (bone, height) in new[] { ("Hips", 1f), ("Head", 1.6f) })
            {
                var b = Child(bone, controller.root, new Vector3(0, height, 0));
                Box(b, new Vector3(0.3f, 0.3f, 0.3f));
                // The bones are kinematic, so Physics.Simulate, which moves only non-kinematic
                // bodies, leaves them where they are placed.
                b.AddComponent<Rigidbody>().isKinematic = true;
            }
            return controller;
        }

        /// <summary>
        /// Each screen is built under Canvas and then hidden with SetActive(false), so select finds
        /// none of them until something activates one.
        /// </summary>
        static GameObject Player()
        {
            var player = Character<PlayerController>("Player");
            var o = player.gameObject;
            var canvas = Child("Canvas", o);
            player.inspectionPanel = Child("Inspection Panel", canvas);
            (player.inspectionRange, player.inspectionLabel) = (3, Label("Inspection Label", player.inspectionPanel));
            player.inspectionPanel.SetActive(false);

            var status = Child("Status", canvas).AddComponent<StatusUI>();
            (status.data, status.healthBar) = (o.GetComponent<CharacterData>(), Child("Health", status.gameObject).AddComponent<Slider>());
            status.deathInfo = Child("Death Info", status.gameObject);
            Label("Death Text", status.deathInfo).text = "You died. Another life begins in 10 seconds.";
            status.deathInfo.SetActive(false);

            // The entry template is made with no parent, so it lies outside the canvas and the
            // player; the inventory and the store both take it as their template.
            var template = Toggle<InventoryToggle>("Entry", null).gameObject;
            var inventory = Child("Inventory", canvas).AddComponent<InventoryUI>();
            var screen = inventory.gameObject;
            (inventory.inventory, inventory.template, inventory.root) = (o.GetComponent<Inventory>(), template, Child("Items", screen).transform);
            (inventory.group, inventory.handItem) = (screen.AddComponent<ToggleGroup>(), Toggle<InventoryToggle>("Hand", screen));
            (inventory.handItem.group, inventory.label, inventory.desription) = (inventory.group, Label("Label", screen), Label("Description", screen));
            player.inventoryUI = screen;
            screen.SetActive(false);

            var store = Child("Store", canvas).AddComponent<StoreUI>();
            screen = store.gameObject;
            (store.controller, store.template, store.root, store.group) = (player, template, Child("Sales", screen).transform, screen.AddComponent<ToggleGroup>());
            (store.label, store.desription, store.count, store.price) = (Label("Label", screen), Label("Description", screen), Label("Count", screen), Label("Price", screen));
            player.storeUI = store;
            screen.SetActive(false);

            var poses = Child("Poses", canvas).AddComponent<AttackPoseUI>();
            poses.attackPoseManager = o.GetComponent<AttackPoseManager>();
            var group = poses.gameObject.AddComponent<ToggleGroup>();
            // Pose 1 to Pose 3 share one group, one toggle for each of the three poses that
            // Character gives every character.
            for (var i = 1; i <= 3; i++)
                Toggle<AttackPoseToggle>($"Pose {i}", poses.gameObject).group = group;
            return o;
        }

        static void Scene()
        {
            var ground = new GameObject("Ground");
            // The ground's box spans y from -1 to 0, since its bottom lies at its origin, so its
            // top is at 0, where characters and items are placed.
            ground.transform.position = new Vector3(0, -1, 0);
            Box(ground, new Vector3(100, 1, 100));
            // Camera.main finds this object by the MainCamera tag, and Frame finds the observer
            // below by its own tag.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            var observer = new GameObject("Main Observer") { tag = "Main Observer" };
            observer.AddComponent<CinemachineFreeLook>();
            var events = new GameObject("EventSystem");
            events.AddComponent<EventSystem>();
            // Only these objects and the factories enter the world through World.Add.
            foreach (var o in new[] { ground, camera, observer, events })
                World.Add(o);

            // Each heading turns a character to face the player. The enemy, 1.5 ahead at 180,
            // faces back along -z, and the merchant, 2.5 to the side at 270, faces along -x.
            foreach (var (type, position, heading) in new[] { ("Player", Vector3.zero, 0f), ("Enemy", new Vector3(0, 0, 1.5f), 180f), ("Merchant", new Vector3(2.5f, 0, 0), 270f) })
            {
                var factory = new GameObject(type + " Factory");
                (factory.transform.position, factory.transform.rotation) = (position, Quaternion.Euler(0, heading, 0));
                factory.AddComponent<CharacterFactory>().type = type;
                World.Add(factory);
            }

            // Item 1, the sword, lies 1 behind the player; item 2, the herb, lies behind and to
            // the left; item 3, the fury charm, lies 5 behind.
            foreach (var (id, position) in new[] { (1u, new Vector3(0, 0, -1)), (2u, new Vector3(-1, 0, -1)), (3u, new Vector3(0, 0, -5)) })
            {
                var item = ItemManifest.instance.Get(id);
                Object.Instantiate(item.gameObject, position, Quaternion.identity).name = item.name;
            }
        }

        /// <summary>
        /// With a null parent the object stays at the root. The position is set after parenting, so
        /// it is local to the parent, and zero by default.
        /// </summary>
        static GameObject Child(string name, GameObject parent, Vector3 position = default)
        {
            var o = new GameObject(name);
            if (parent)
                o.transform.SetParent(parent.transform);
            o.transform.localPosition = position;
            return o;
        }

        // A box collider whose bottom face lies at the object's origin.
        static void Box(GameObject o, Vector3 size)
        {
            // For the 1.8-tall character box the center is at y 0.9, so the box spans 0 to 1.8
            // above the origin.
            var box = o.AddComponent<Collider>();
            (box.center, box.size) = (new Vector3(0, size.y / 2, 0), size);
        }

        static Text Label(string name, GameObject parent)
        {
            return Child(name, parent).AddComponent<Text>();
        }

        // A toggle with its label at Background/Text, where the toggles' own code looks for it.
        static T Toggle<T>(string name, GameObject parent) where T : Toggle
        {
            var o = Child(name, parent);
            var toggle = o.AddComponent<T>();
            // T must declare a public instance field named label, because GetField returns null
            // otherwise and this line throws.
            typeof(T).GetField("label").SetValue(toggle, Label("Text", Child("Background", o)));
            return toggle;
        }
    }
}
