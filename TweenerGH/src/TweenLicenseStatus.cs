/*
 * A Grasshopper component that optionally stores a license key and then reports the license state.
 * A supplied key is filtered to lowercase letters and digits and written to Tweener.lic under
 * %appdata%. It then outputs TweenerG.Li text and dates, the device ID, the stored key, the
 * version and assembly paths, and sets the component message from a status code. Unlike the
 * example components, it checks only CheckAgreed and not TweenerG.Expired, so it still reports
 * after expiry.
 */
using System;
using System.Linq;
using System.IO;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Tweener;

using Grasshopper.Kernel.Attributes;
using System.Drawing;

namespace TweenerGH
{
    public class TweenLicenseStatus : GH_Component
    {
        public override Guid ComponentGuid {get {return new Guid("E4A758E1-5A57-4D28-A422-A1712443A254"); }}
        public TweenLicenseStatus()
            : base("TweenerLicenseStatus", "License", "Manage your license status.", "Tweener", "TweenerExampleInput")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Your license key", "license key", "Your license key to apply", GH_ParamAccess.item);
            // Optional, so the component can be used only to read status, with no key connected.
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("License info", "", "Tweener license information");
            pManager.Register_StringParam("deviceID", "DeviceID", "Your device ID");
            pManager.Register_StringParam("license key", "", "Your license key if present");
            pManager.Register_StringParam("lease start", "", "Lease start");
            pManager.Register_StringParam("lease end", "", "Lease end");
            pManager.Register_StringParam("Tweener version", "version", "Tweener version");
            pManager.Register_StringParam("loaded from", "loc", "Current tweener assembly");
            pManager.Register_StringParam("G1 loaded from", "", "Current G1 assembly");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.CheckAgreed()) return;
            // get the key
            string key = null;
            DA.GetData(0, ref key);
            // Keys of 1 to 39 characters stop here before anything is written. Empty or
            // unconnected input skips this check, and keys longer than 40 characters pass it and
            // reach the filter below.
            if (key != null && key.Length > 0 && key.Length < 40) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "You provided a license key but it's only " + key.Length + " characters long. We need 40."); return; }

            //write the key
            string aadrr = System.Environment.ExpandEnvironmentVariables("%appdata%\\Tweener.lic");
            if (key != null && key != "")
            {
                string alph = "";
                // Keeps only characters that are digits or lowercase a–z: anything within '0'..'z'
                // that is either at most '9' or at least 'a'. Example: "AB-12cd" becomes "12cd".
                for (int y = 0; y < key.Length; y++) if (key[y] >= '0' && key[y] <= 'z' && (key[y] <= '9' || key[y] >= 'a')) alph = alph + key[y];
                StreamWriter writer = null;
                try
                {
                    // This StreamWriter constructor overwrites any existing file, so the filtered
                    // key replaces the previous contents.
                    writer = new StreamWriter(aadrr);
                    if (writer == null) throw new Exception("Could not write to " + aadrr + " for unkown reasons.");
                    writer.Write(alph);
                    writer.Close();
                }
                catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message); return; }
                finally { if (writer != null) writer.Dispose(); }
                // The length check runs after the file has been written, so a filtered key other
                // than 40 characters is still stored before this warning returns.
                if (alph.Length != 40) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This key doesn't work ... it must have 40 alphanumeric lowercase letters or digits."); return; }
            }

            //read the key

            string storedmac = TweenerG.macaddress;
            // Outputs 0 and 1 are set before the file is read, so they are filled whether or not
            // the key file exists.
            DA.SetData(0, TweenerG.Li.Item2);
            DA.SetData(1, storedmac);
            if (File.Exists(aadrr))
            {
                using (StreamReader sr = new StreamReader(aadrr))
                {
                    char[] chars = new char[40];
                    // Reads at most 40 characters. If the file holds fewer, the rest of the buffer
                    // is filled with NUL characters, so output 2 is always a 40-character string.
                    int hm = sr.Read(chars, 0, 40);
                    if (hm < 40) for (int m = hm; m < 40; m++) chars[m] = (char)0;

                    DA.SetData(2, new string(chars));
                }
            }
            else DA.SetData(2, "License key file " + aadrr + " not found");

            DA.SetData(3, TweenerG.Li.Item3.ToShortDateString());
            DA.SetData(4, TweenerG.Li.Item4.ToShortDateString());

            // Matching "ffline" catches both "Offline" and "offline". When it matches, the offline
            // text takes precedence over the numeric status in Li.Item1.
            if (TweenerG.Li.Item2.Contains("ffline")) this.Message = "offline";
            else
                switch (TweenerG.Li.Item1)
                {
                    case 15: this.Message = "Pro Valid"; break;
                    case 16: this.Message = "Pro about to expire"; break;
                    case 17: this.Message = "Pro expired"; break;
                    case 18: this.Message = "Free Valid"; break;
                    case 19: this.Message = "Free about to expire"; break;
                    case 20: this.Message = "Free expired"; break;
                    case 21: this.Message = "Tweener version is too old."; break;
                    // Codes outside 15–21 clear the message.
                    default: this.Message = ""; break;
                }
            DA.SetData(5, ghcomponentInfo.version);
            var a = typeof(TweenLicenseStatus).Assembly.Location;
            var b = typeof(GH_Component).Assembly.Location;
            DA.SetData(6, a);
            DA.SetData(7, b);
            Atoms.atoms.Add(new Atom(0,this.GetType().Name));
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return TweenerG.GetIcon("0E", true);
            }
        }
    }
}
