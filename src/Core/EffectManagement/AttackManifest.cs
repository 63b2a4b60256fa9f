/*
 * An asset holding the formulas used when one character hits another, loaded by name from
 * Resources. CalcTempData evaluates each named precomputed expression against the attacker's
 * frameData and collects the results as float columns of a one-row TEMP table. UpdateData
 * evaluates each assignment against the victim's frameData and writes the result into the named
 * attribute. Both work by setting the Expression of the Result column and reading row 0, so that
 * column must exist, as CharacterData.Update ensures.
 */
using System;
using System.Data;
using Unity.Collections;
using UnityEngine;

namespace Regret.Core.EffectManagement
{
    [CreateAssetMenu(menuName = "Attack Manifest")]
    public class AttackManifest : ScriptableObject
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
            [ReadOnly]
            public string targetAttribute;

            public string expression;


            public Assignment(string targetAttribute)
            {
                this.targetAttribute = targetAttribute;
                expression = "";
            }
        }


        /// <summary>
        /// Each access calls Resources.Load.
        /// </summary>
        public static AttackManifest instance => Resources.Load<AttackManifest>("Attack Manifest");


        public ComputeExpression[] precomputedExpressions = new ComputeExpression[9];
        public Assignment[] assignments = new Assignment[9];


        public DataTable CalcTempData(DataTable data)
        {
            DataTable result = new DataTable("TEMP");
            result.Rows.Add();

            // Empty names are skipped, and a repeated name overwrites the earlier value in the
            // same column.
            foreach (var i in precomputedExpressions)
                if (!string.IsNullOrEmpty(i.name))
                {
                    if (!result.Columns.Contains(i.name))
                        result.Columns.Add(i.name, typeof(float));

                    data.Columns["Result"].Expression = i.expression;
                    result.Rows[0][i.name] = (float)data.Rows[0]["Result"];
                }

            return result;
        }


        public void UpdateData(DataTable data)
        {
            foreach (var i in assignments)
                if (!string.IsNullOrEmpty(i.targetAttribute))
                {
                    data.Columns["Result"].Expression = i.expression;
                    data.Rows[0][i.targetAttribute] = (float)data.Rows[0]["Result"];
                }
        }
    }
}
