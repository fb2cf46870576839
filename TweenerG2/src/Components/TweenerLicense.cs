/*
 * Reports the Tweener license status from the native layer: a readable label, the raw code and
 * message, the lease window as text, the machine MAC string, and the plug-in version and location.
 * The optional key input is only checked for length and is then ignored. The native reads are
 * wrapped so that a thrown exception becomes a component error, and a usage atom with a zero count
 * is recorded at the end.
 */
using System;
using System.Reflection;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Tweener;
using TweenerG2;

#nullable disable

namespace TweenerG2.Components
{
    [IoId("9B8A72E3-4C61-4D2F-8A55-2E9F3B1D4C87")]
    public sealed class TweenerLicense : Component
    {
        public TweenerLicense()
            : base(new Nomen(
                "Tweener License",
                "Status of the current Tweener license.",
                "Tweener", "Utilities"))
        {
        }

        public TweenerLicense(IReader r) : base(r) { }

        protected override IIcon IconInternal
            => new SvgIcon("tw_license");

        protected override void AddInputs(InputAdder inputs)
        {
            // The default is a single empty string, which passes the length check.
            inputs.AddText("License key", "K",
                    "Your 40-character license key (currently unused — Tweener validates online).",
                    Access.Item)
                .Set(new[] { "" });
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Status", "S", "License status label", Access.Item);
            outputs.AddInteger("Code", "C", "Native status code", Access.Item);
            outputs.AddText("Message", "M", "Verbatim native status message", Access.Item);
            outputs.AddText("Lease start", "LS", "Lease start (UTC)", Access.Item);
            outputs.AddText("Lease end", "LE", "Lease end (UTC)", Access.Item);
            outputs.AddText("MAC", "MAC", "Machine MAC address used for license binding", Access.Item);
            outputs.AddText("Version", "Ve", "Tweener G2 plug-in version", Access.Item);
            outputs.AddText("Loaded from", "Loc", "Plug-in assembly location", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // A null or empty key is accepted. Any length other than 40 stops the component before
            // the native query.
            access.GetItem(0, out string licenseKey);
            // The license key is otherwise unused; reject malformed input up-front.
            if (!string.IsNullOrEmpty(licenseKey) && licenseKey.Length != 40)
            {
                access.AddError("License key length",
                    "A license key must be exactly 40 characters; got " + licenseKey.Length + ".");
                return;
            }

            Tuple<int, string, DateTime, DateTime> info;
            string mac;
            // Both native reads share one try block, so a failure in either leaves no output set.
            try
            {
                info = TweenerG.Li;
                mac = TweenerG.macaddress ?? "";
            }
            catch (Exception ex)
            {
                access.AddError("Native license probe failed", ex.Message);
                return;
            }

            // A null info tuple gives code -1, an empty message and DateTime.MinValue for both
            // lease ends.
            int code = info?.Item1 ?? -1;
            string message = info?.Item2 ?? "";
            DateTime beg = info?.Item3 ?? DateTime.MinValue;
            DateTime end = info?.Item4 ?? DateTime.MinValue;

            access.SetItem(0, StatusLabel(code));
            access.SetItem(1, code);
            access.SetItem(2, message);
            // Format "u" writes the universal sortable pattern with a trailing Z. It does not
            // convert the value to UTC.
            access.SetItem(3, beg.ToString("u"));
            access.SetItem(4, end.ToString("u"));
            access.SetItem(5, mac);

            Assembly asm = typeof(TweenerLicense).Assembly;
            // A missing assembly version is shown as "?".
            access.SetItem(6, asm.GetName().Version?.ToString() ?? "?");
            access.SetItem(7, asm.Location);

            Tweener.Atoms.atoms.Add(new Tweener.Atom(0, GetType().Name));
        }

        // Human-readable label for the native status codes: 15/16/17 = Pro-mode
        // states, 18/19/20 = Free-mode states, 21 = version unsupported.
        // Anything else is reported with the raw code.
        private static string StatusLabel(int code)
        {
            // Codes are matched exactly, so any value outside 15 to 21, including the -1 fallback,
            // reaches the default branch, for example "Unknown (-1)".
            switch (code)
            {
                case 15: return "Pro valid";
                case 16: return "Pro about to expire";
                case 17: return "Pro expired";
                case 18: return "Free valid";
                case 19: return "Free about to expire";
                case 20: return "Free expired";
                case 21: return "This Tweener version is no longer supported";
                default: return "Unknown (" + code + ")";
            }
        }
    }
}
