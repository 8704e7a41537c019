/*
 * Orders CKonfigEntry objects for ArrayList.Sort, ascending and case-insensitive, by device type
 * padded to 12 characters plus version. It uses CParam.CompEntry's one-zero padding and '*'-to-'z'
 * rule; arguments that are not CKonfigEntry throw InvalidCastException.
 */
using System;
using System.Collections;

namespace DormeVex.Data
{
    public class myReverserClass : IComparer
    {
        int IComparer.Compare(Object x, Object y)
        {

            string valueX = ((CKonfigEntry)x).Version;
            string valueY = ((CKonfigEntry)y).Version;
            if (valueX.Length < 6)
                valueX = "0" + valueX;
            if (valueY.Length < 6)
                valueY = "0" + valueY;

            valueX = valueX.Replace('*', 'z');
            valueY = valueY.Replace('*', 'z');

            string xs = ((CKonfigEntry)x).device.Type.PadRight(12) + valueX;
            string ys = ((CKonfigEntry)y).device.Type.PadRight(12) + valueY;
            int n = new CaseInsensitiveComparer().Compare(xs, ys);
            

            return n;
        }
    }
}
