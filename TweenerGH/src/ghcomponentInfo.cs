/*
 * Registers the library with Grasshopper, supplying its name, description, icons loaded through
 * TweenerG.GetIcon, a fixed identifier, a shared version string and an expiring license.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace TweenerGH
{
    public class ghcomponentInfo : GH_AssemblyInfo
    {
        public ghcomponentInfo() { }

        public override string Name => "Tweener";

        public override string AssemblyName => "TweenerGH";

        public override Bitmap Icon => Tweener.TweenerG.GetIcon("icon", true);

        public override Bitmap AssemblyIcon => Tweener.TweenerG.GetIcon("icon", true);

        public override string Description => "Tween between curves on any curved surface, without undercuts - and edit the result freely";

        /// <summary>
        /// Get-only with no initializer, so it stays null; AssemblyLicense likewise keeps its
        /// default value.
        /// </summary>
        public override string AssemblyDescription { get; }

        public override Guid Id => new Guid("4038af74-293a-4911-92f3-464257c4153e");

        public override string AuthorName => "Alex Example";

        public override string AuthorContact => "contact@author.example";

        public override string Version => version;

        public override string AssemblyVersion => version;

        /// <summary>
        /// Static so the version can be read without an instance; Version and AssemblyVersion both
        /// return it.
        /// </summary>
        public static string version => "0.7.7002.1019";

        public override GH_LibraryLicense AssemblyLicense { get; }

        public override GH_LibraryLicense License => GH_LibraryLicense.expiring;
    }
}
