/*
 * Tells design time from run time by checking which public key token ends the full name of the
 * assembly that defines int. Each method compares against its own fixed token, and both return
 * false when neither matches.
 */
using System;
using System.Reflection;

namespace aisDataSetUtil
{
    public class DesignerUtil
    {
        public static bool IsDesignTime()
        {
            Assembly asm = typeof(int).Assembly;
            if (asm != null)
            {
                // ToUpper makes the match independent of the letter case of the name.
                if (asm.FullName.ToUpper().EndsWith("B77A5C561934E089"))
                {
                    return true;
                }
            }

            return false;
        }

        
        public static bool IsRunTime()
        {
            Assembly asm = typeof(int).Assembly;
            if (asm != null)
            {
                if (asm.FullName.ToUpper().EndsWith("969DB8053D3322AC"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
