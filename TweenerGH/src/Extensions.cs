/*
 * Gives components a CheckAgreed extension, which most solves here test first; as written it
 * always returns true.
 */
using System;
using Grasshopper.Kernel;

namespace TweenerGH
{
    public static class Extensions
    {
        static string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TweenerTermsAgreed.txt";

        public static bool CheckAgreed(this GH_Component c)
        {
            return true;
        }
    }
}
