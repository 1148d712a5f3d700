/*
 * Holds one SEL GOOSE subscription read from an SCL Private element, with its receive entries.
 * Each entry's tdlString is turned into parallel Type, PreFix and IsInput lists. Equal defines the
 * identity used to deduplicate subscriptions, and SCD fills nPoints from the Type counts.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AppSCD
{
    public class esel_GooseSubscription
    {
        /// <summary>
        /// Identity is iedName, appId, goCbRef and datSetRef only. selfIedName, ldInst, cbName,
        /// datSet and the entries are ignored, so subscriptions from different own IEDs to the same
        /// block compare equal.
        /// </summary>
        public bool Equal (esel_GooseSubscription gseSub)
        {
            if (gseSub.iedName == iedName && gseSub.appId == appId && gseSub.goCbRef == goCbRef && gseSub.datSetRef == datSetRef)
                return true;
            else
                return false;
        }

        public string selfIedName { get; set;} = "";
        public string iedName { get; set; } = "";
        public string ldInst { get; set; } = "";
        public string cbName { get; set; } = "";
        public string datSet { get; set; } = "";
        public string appId { get; set; } = "";
        public string goCbRef { get; set; } = "";
        public string datSetRef { get; set; } = "";

        public int nPoints { get; set; } = 0;

        public List<esel_GooseRxEntry> esel_GooseRxEntry {get; set;} = new List<esel_GooseRxEntry>();
    }

    public class esel_GooseRxEntry
    {
        public string tdlString { get; set; } = "";
        /// <summary>
        /// Type, PreFix and IsInput stay null until ProcessTdlString runs; afterwards they have the
        /// same length and share indexes.
        /// </summary>
        public List<string> Type = null;
        public List<string> PreFix = null;

        public bool[] IsInput = null;

        /// <summary>
        /// Example: "{(x)A,(r1)B,C}" trims to "(x)A,(r1)B,C" and yields PreFix x, r1, "" with Type
        /// A, B, C and IsInput true, false, false. An entry counts as input only when its prefix is
        /// non-empty and does not start with r and a digit. Spaces are kept, so "A, B" gives the
        /// type " B".
        /// </summary>
        public void ProcessTdlString()
        {
            List<string> Types = new List<string>();
            List<string> PreFixes = new List<string>();

            // Remove the outer curly braces
            string types = tdlString.Trim('{', '}');

            // Split the types based on the comma separator, keeping an optional prefix in parentheses
            string pattern = @"\(([^)]+)\)([^,]+)|([^,]+)";

            MatchCollection matches = Regex.Matches(types, pattern);
            foreach (Match match in matches)
            {
                if (match.Groups[1].Success)
                {
                    PreFixes.Add(match.Groups[1].Value);
                    Types.Add(match.Groups[2].Value);
                }
                else
                {
                    PreFixes.Add("");
                    Types.Add(match.Groups[3].Value);
                }
            }

            IsInput = new bool[Types.Count];

            for (int i = 0; i < Types.Count; i++)
            {
                if (PreFixes[i] == "" || Regex.IsMatch(PreFixes[i], @"^r\d+"))
                    IsInput[i] = false;
                else
                    IsInput[i] = true;
            }

            Type = Types;
            PreFix = PreFixes;
            return;
        }
    }
}
