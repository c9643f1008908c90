using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Dorrovan.SDK2;
using ItemSetCtrlLibrary;

namespace Main
{
    public partial class MainForm
    {
        /// <summary>One setting control per row of the configuration table; a change is sent as a Menu command.</summary>
        partial void FillSettings()
        {
            settingsPanel.Controls.Clear();
            foreach (DataRow row in info.ConfigParameters.MTable.Rows)
            {
                string tag = row["FullTag"].ToString();
                ItemSetCtrl ctrl = CreateSetting(row["Value"].ToString(), row["ValueRange"].ToString());
                ctrl.Text = row["FullTagCh"].ToString();
                ctrl.ValueChanged += (s, e) =>
                {
                    CommandResponse answer = info.SendCommand(tag, ctrl.ActualValue(ctrl.Value), CommandTypes.Menu);
                    Log($"{tag} = {ctrl.Value}: result {answer.Result} {answer.Value}");
                };
                settingsPanel.Controls.Add(ctrl);
            }
        }

        /// <summary>
        /// The control for a ValueRange: "k:text|k:text…" is a switch when the keys are 1 and 0, else a
        /// choice; "min-max" a number; anything else free text.
        /// </summary>
        internal static ItemSetCtrl CreateSetting(string value, string range)
        {
            Match number = Regex.Match(range, @"^(-?\d+)-(-?\d+)$");
            if (number.Success)
                return new IntSetCtrl(value, value, number.Groups[1].Value, number.Groups[2].Value, "");
            if (!Regex.IsMatch(range, @"^[^:|]+:[^|]*(\|[^:|]+:[^|]*)*$"))
                return new BlockValueSetCtrl(value, value);
            var meanings = new Dictionary<string, string>();
            foreach (string pair in range.Split('|'))
            {
                int colon = pair.IndexOf(':');
                meanings[pair.Substring(0, colon)] = pair.Substring(colon + 1);
            }
            if (meanings.Count == 2 && meanings.ContainsKey("1") && meanings.ContainsKey("0"))
                return new BoolValueSetCtrl(value, value, "1:" + meanings["1"] + "|0:" + meanings["0"]);
            return new CmbSetCtrl(value, value, meanings);
        }
    }
}
