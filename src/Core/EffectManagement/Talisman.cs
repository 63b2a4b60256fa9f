/*
 * An asset describing one talisman effect: when it fires, an optional condition, formulas
 * evaluated from the wearer's stats, and assignments applied to a target's frame stats. The public
 * UpdateData filters by CallTime and condition and fills tempData with precomputed values. It then
 * resolves the target table, passes tempData to MergeRow, and runs the assignments there.
 * Initiative talismans skip the CallTime filter. Only Self and Enemies resolve to a table.
 */
using System;
using System.Data;
using Regret.Core.Data;
using Regret.Utility;
using Unity.Collections;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Talisman")]
    public class Talisman : ScriptableObject
    {
        [Serializable]
        public struct ComputeExpression
        {
            public string name;
            public string expression;
        }


        [Serializable]
        public struct Assignment
        {
            public string targetAttribute;
            public string expression;
        }


        /// <summary>
        /// Bit flags, so availableSlot can combine both; a value of 3 means weapon and accessory.
        /// </summary>
        [Flags]
        public enum Slot
        {
            Weapon = 1 << 0,
            Accessory = 1 << 1,
        }


        public enum Usage
        {
            Initiative,
            Passive,
            Conditional,
            Poison,
        }


        public enum CallTime
        {
            Normal,
            BeforeAttack,
            AfterAttack,
            BeforeBeingAttacked,
            AfterBeingAttacked,
        }


        public enum EffectiveTarget
        {
            Self,
            Allies,
            Enemies
        }


        public uint id;
        public string label;
        [TextArea] public string description;
        public Usage usage;
        public Slot availableSlot;


        [TextArea]
        public string conditionExpression;
        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];
        public Assignment[] assignments = new Assignment[9];


        public CallTime callTime;
        public EffectiveTarget effectiveTarget;

        
        public void UpdateData(DataTable data, DataTable builtin, DataTable tempData, CallTime callTime)
        {
            if (!CalcTempData(data, tempData, callTime))
                return;

            var target = ResolveTarget(data, builtin, callTime);
            if (target == null)
                return;

            target.MergeRow(tempData, 0);

            UpdateData(target, callTime);
        }


        bool CalcTempData(DataTable data, DataTable tempData, CallTime callTime)
        {
            // Non-Initiative talismans run only at their own callTime.
            if (usage != Usage.Initiative && callTime != this.callTime)
                return false;

            // Conditional talismans evaluate conditionExpression on the wearer's table and stop
            // when it is false.
            if (usage == Usage.Conditional)
            {
                data.Columns["ConditionResult"].Expression = conditionExpression;
                Debug.Log(data.Rows[0]["ConditionResult"]);
                if (!(bool)data.Rows[0]["ConditionResult"])
                    return false;
            }

            foreach (var i in precomputedExpressions)
                if (!string.IsNullOrEmpty(i.name))
                {
                    if (!tempData.Columns.Contains(i.name))
                        tempData.Columns.Add(i.name, typeof(float));

                    data.Columns["Result"].Expression = i.expression;
                    tempData.Rows[0][i.name] = (float)data.Rows[0]["Result"];
                }

            return true;
        }


        /// <summary>
        /// Enemies resolves to the Target during attacks or for Initiative talismans, and to the
        /// Attacker while being attacked. Allies, a Normal call for a non-Initiative Enemies
        /// talisman, and a dead or missing character all return null, which stops the effect.
        /// </summary>
        DataTable ResolveTarget(DataTable data, DataTable builtin, CallTime callTime)
        {
            if (effectiveTarget == EffectiveTarget.Self)
                return data;

            if (effectiveTarget == EffectiveTarget.Enemies)
            {
                if (usage == Usage.Initiative)
                    return CharacterData.Find(builtin.Rows[0]["Target"] as string)?.frameData;

                if (callTime == CallTime.BeforeAttack || callTime == CallTime.AfterAttack)
                    return CharacterData.Find(builtin.Rows[0]["Target"] as string)?.frameData;

                if (callTime == CallTime.BeforeBeingAttacked || callTime == CallTime.AfterBeingAttacked)
                    return CharacterData.Find(builtin.Rows[0]["Attacker"] as string)?.frameData;
            }

            return null;
        }


        /// <summary>
        /// Runs on the target's table, so a Conditional talisman's condition is checked again
        /// there, now against the target's stats plus the merged temp columns.
        /// </summary>
        void UpdateData(DataTable data, CallTime callTime)
        {
            if (usage != Usage.Initiative && callTime != this.callTime)
                return;

            data.Columns["ConditionResult"].Expression = conditionExpression;

            if (usage == Usage.Conditional && !(bool)data.Rows[0]["ConditionResult"])
                    return;
            
            foreach (var i in assignments)
                if (!string.IsNullOrEmpty(i.targetAttribute))
                {
                    data.Columns["Result"].Expression = i.expression;
                    data.Rows[0][i.targetAttribute] = (float)data.Rows[0]["Result"];
                }
        }
    }
}
