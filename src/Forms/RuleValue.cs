/*
 * Splits a rule string at '|' into parallel values and steps arrays. Each "||" is first reduced to
 * "|". A part such as "5s2" gives value "5" and step 2, and a part without 's' gives step 0. Text
 * after 's' that is not a number makes Convert.ToInt32 throw.
 */
using System;
using System.Linq;

namespace DormeVex.Forms
{
    public class RuleValue  // Class zur Unterteilung des Rulestrings in werte und Schritte 
    {
        public string[] values;
        public int[] steps;
        public RuleValue(string ruleStr)
        {
            ruleStr = ruleStr.Replace("||","|");

            string[] finalValues = ruleStr.Split('|');
            values = new string[finalValues.Length];
            steps = new int[finalValues.Length];

            for (int i = 0; i < finalValues.Length; i++)
            {
                if (finalValues[i].Contains("s"))
                {
                    values[i] = finalValues[i].Split('s')[0];
                    steps[i] = Convert.ToInt32(finalValues[i].Split('s')[1]);
                }
                else
                {
                    values[i] = finalValues[i].Split('s')[0];
                    steps[i] = 0;
                }
            }
        }
    }
}
