/*
 * Copies one row from a second DataTable into the same row index of the first, matching columns by
 * name, then logs the source table as XML.
 */
using System;
using System.Data;
using UnityEngine;

namespace Regret.Utility
{
    public static class Extension
    {
        public static void MergeRow(this DataTable ori, DataTable oth, int row)
        {
            foreach (DataColumn col in oth.Columns)
            {
                if (!ori.Columns.Contains(col.ColumnName))
                {
                    // Added with the source column's type so the copy below has a column to land
                    // in.
                    ori.Columns.Add(col.ColumnName, col.DataType);
                }

                if (!oth.Rows[row].IsNull(col))
                {
                    ori.Rows[row][col.ColumnName] = oth.Rows[row][col];
                }
            }

            var sw = new System.IO.StringWriter();
            oth.WriteXml(sw);
            Debug.Log(sw);
        }
    }
}
