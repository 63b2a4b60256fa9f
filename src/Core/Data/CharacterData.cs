/*
 * Holds a character's stats in one-row DataTables and runs them through a per-frame cycle. Start
 * builds persistentData (Health, Attack, Defense, Energy) and builtinData (Attacker, Target,
 * Money). Each Update copies persistentData into a fresh frameData with RAND, Result and
 * ConditionResult columns, raises OnUpdateEvent, and opens the window in which WeaponAttack and
 * Kill may proceed. LateUpdate closes the window, checks for death, and copies Health back before
 * disposing frameData. Death raises OnDeadEvent, and ten seconds later a new character is built
 * and this one is renamed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Regret.Core.EffectManagement;
using UnityEngine;
using Regret.Utility;

namespace Regret.Core.Data
{
    public class CharacterData : MonoBehaviour
    {
        public DataTable persistentData;
        public DataTable builtinData;
        public DataTable frameData;

        /// <summary>
        /// True from the end of Update until LateUpdate; WeaponAttack and Kill wait for it so that
        /// a current frameData exists.
        /// </summary>
        bool isInUpdateLoop = false;

        public bool isDying = false;
        public bool isDead = false;

        public delegate void UpdateHandler(DataTable data, DataTable builtin);
        // 用于对角色数据进行常规访问和更新，在末尾进行数据提交修改
        public event UpdateHandler OnUpdateEvent;
        // 用于在攻击前对角色数据进行访问和更新，在末尾立刻攻击当前目标，用于执行攻击、施加BUFF等角色主动使用的技能
        public event UpdateHandler OnBeforeAttackEvent;
        // 用于在攻击后对主角色数据进行访问和更新，在末尾提交修改到前台，用于攻击附加效果、BUFF结算等
        public event UpdateHandler OnAfterAttackEvent;
        // 用于在被攻击前对角色数据进行访问和更新，在末尾进行数据提交，用于反击、受伤效果等
        public event UpdateHandler OnBeforeBeingAttackedEvent;
        // 用于在被攻击后对角色数据进行访问和更新，在末尾提交修改到前台，用于存在吸血效果的诱饵等
        public event UpdateHandler OnAfterBeingAttackedEvent;
        // 用于处理角色死亡前的救助逻辑，如果在当前帧能将生命恢复至一定程度则能避免死亡
        public event UpdateHandler OnDyingEvent;
        public event Action OnDeadEvent;
        public event Action OnRespawnEvent;


        public static CharacterData Find(string repr)
        {
            var target = GameObject.Find(repr)?.GetComponent<CharacterData>();
            if (target && !target.isDead)
                return target;

            return null;
        }


        void Start()
        {
            persistentData = new DataTable("PersistentData");
            persistentData.Columns.Add("Health", typeof(float));
            persistentData.Columns.Add("Attack", typeof(float));
            persistentData.Columns.Add("Defense", typeof(float));
            persistentData.Columns.Add("Energy", typeof(float));
            // All readers use row 0 only.
            persistentData.Rows.Add(100, 10, 10, 100);

            builtinData = new DataTable("BuiltinData");
            builtinData.Columns.Add("Attacker", typeof(string));
            builtinData.Columns.Add("Target", typeof(string));
            builtinData.Columns.Add("Money", typeof(long));
            builtinData.Rows.Add();
            // Attacker and Target start null, and Money starts at 10000.
            builtinData.Rows[0]["Money"] = 10000;
        }


        void Update()
        {
            // A fresh copy each frame, so edits to stats other than Health do not carry over to
            // the next frame.
            frameData = persistentData.Copy();
            frameData.TableName = $"{name}.FrameData";

            // A per-frame random factor between 0.9 and 1.1 that expressions can reference by
            // column name.
            frameData.Columns.Add("RAND", typeof(float));
            frameData.Rows[0]["RAND"] = UnityEngine.Random.Range(0.9f, 1.1f);

            // Result and ConditionResult are scratch computed columns; their Expression is
            // reassigned to evaluate each formula.
            frameData.Columns.Add("Result", typeof(float));
            frameData.Columns.Add("ConditionResult", typeof(bool));

            isInUpdateLoop = true;
            OnUpdateEvent?.Invoke(frameData, builtinData);
        }


        /// <summary>
        /// Victim side of an attack. It records the attacker and runs the before handlers, passes
        /// the attacker's tempData to MergeRow, applies the manifest assignments, and then runs the
        /// after handlers. Both tables are logged as XML.
        /// </summary>
        public void GotWeaponAttack(string attacker, DataTable tempData)
        {
            if (isDead)
                return;
            
            builtinData.Rows[0]["Attacker"] = attacker;

            OnBeforeBeingAttackedEvent?.Invoke(frameData, builtinData);

            frameData.MergeRow(tempData, 0);
            AttackManifest.instance.UpdateData(frameData);
            
            OnAfterBeingAttackedEvent?.Invoke(frameData, builtinData);

            var stringWriter = new StringWriter();
            frameData.WriteXml(stringWriter);
            persistentData.WriteXml(stringWriter);
            Debug.Log(stringWriter.ToString());
        }


        /// <summary>
        /// Waits for the update window, then runs the before-attack handlers and computes temp
        /// values from this character's frameData. These go to the character named in builtinData
        /// Target; a missing or dead target receives nothing, but the after-attack handlers still
        /// run.
        /// </summary>
        public async Task WeaponAttack()
        {
            if (isDead)
                return;

            await Task.Run(() => { while (!isInUpdateLoop) ; });

            OnBeforeAttackEvent?.Invoke(frameData, builtinData);

            var tempData = AttackManifest.instance.CalcTempData(frameData);
            var target = CharacterData.Find(builtinData.Rows[0]["Target"] as string);
            target?.GotWeaponAttack(this.name, tempData);

            OnAfterAttackEvent?.Invoke(frameData, builtinData);
        }


        /// <summary>
        /// Sets frame Health to 0 once the window is open, so LateUpdate's dying check runs and
        /// OnDyingEvent handlers can still restore Health.
        /// </summary>
        public async Task Kill()
        {
            if (isDead)
                return;

            await Task.Run(() => { while (!isInUpdateLoop) ; });

            frameData.Rows[0]["Health"] = 0;
        }


        public void ResolveTarget(string target)
        {
            builtinData.Rows[0]["Target"] = target;
        }


        void LateUpdate()
        {
            isInUpdateLoop = false;

            // Health at or below 0 triggers the dying check; otherwise isDying keeps its previous
            // value.
            if ((float)frameData.Rows[0]["Health"] <= 0)
                isDying = OnDying();

            if (isDying)
                StartCoroutine(Die());

            // Only Health carries over into persistentData.
            persistentData.Rows[0]["Health"] = (float)frameData.Rows[0]["Health"];
            frameData.Dispose();
        }


        /// <summary>
        /// Returns true, meaning death, unless an OnDyingEvent handler raised Health above 0; a
        /// character already dead returns false.
        /// </summary>
        bool OnDying()
        {
            if (isDead)
                return false;

            OnDyingEvent?.Invoke(frameData, builtinData);
            return (float)frameData.Rows[0]["Health"] <= 0;
        }


        /// <summary>
        /// Sets isDead before the log and the event so later calls stop early, then waits 10
        /// seconds before Respawn.
        /// </summary>
        IEnumerator Die()
        {
            if (isDead)
                yield break;

            isDead = true;
            isDying = false;

            Debug.Log($"{name} is killed by {builtinData.Rows[0]["Attacker"]}");

            OnDeadEvent?.Invoke();

            yield return new WaitForSeconds(10f);

            Respawn();
        }


        void Revive()
        {
        }


        /// <summary>
        /// Build receives the name before the suffix is added; afterwards this object no longer has
        /// the original name.
        /// </summary>
        void Respawn()
        {
            CharacterFactory.Build(name);

            name += "[Dead]";

            OnRespawnEvent?.Invoke();
        }
    }
}
